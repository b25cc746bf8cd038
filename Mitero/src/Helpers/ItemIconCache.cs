/*
 * Hands out one frozen bitmap per icon URI from a process-wide memory cache that drops entries
 * left unused for five minutes.
 */
using System;
using System.Runtime.Caching;
using System.Windows.Media.Imaging;

namespace Mitero.Helpers
{
	public static class ItemIconCache
	{
		private static readonly MemoryCache Cache = new MemoryCache("ItemIcons");

		public static BitmapImage GetBitmapImage(Uri uri)
		{
			// The key is the URI's text, so two Uri objects with equal strings share one entry.
			string itemKey = uri.ToString();
			BitmapImage bitmap = Cache.Get(itemKey) as BitmapImage;

			if (bitmap != null)
			{
				return bitmap;
			}

			bitmap = new BitmapImage(uri);
			if (bitmap.CanFreeze)
			{
				bitmap.Freeze();
			}

			CacheItemPolicy cacheItemPolicy = new CacheItemPolicy
			{
				SlidingExpiration = TimeSpan.FromMinutes(5),
			};

			// If another caller added this key first, Add keeps that entry, and this new bitmap is
			// still returned.
			Cache.Add(itemKey, bitmap, cacheItemPolicy);
			return bitmap;
		}
	}
}
