/*
 * Holds an SSO ticket id with optional creation and expiration times.
 */
using System;

namespace Mitero.Auth
{
	public class SsoTicket
	{
		public string Id { get; set; }
		public DateTime? Creation { get; set; }
		public DateTime? Expiration { get; set; }
	}
}
