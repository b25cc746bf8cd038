/*
 * Immutable message bundling ItemBrowserOptions with a callback that takes a sequence of Item. The
 * constructor stores both as given, without null checks.
 */
using System;
using System.Collections.Generic;
using Mitero.Wpf.Models;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Messages
{
    public class DisplayItemBrowserMessage
    {
        public DisplayItemBrowserMessage(ItemBrowserOptions options, Action<IEnumerable<Item>> callback)
        {
            Options = options;
            Callback = callback;
        }

        public ItemBrowserOptions Options { get; }
        public Action<IEnumerable<Item>> Callback { get; }
    }
}
