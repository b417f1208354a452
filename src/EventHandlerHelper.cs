/*
 * Raises events through extension calls that accept a null handler, so callers need not check for
 * subscribers; the shorter overloads supply a null sender or EventArgs.Empty and forward to the
 * full overload.
 */
using System;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class EventHandlerHelper
    {
        public static void Raise(this EventHandler handler)
        {
            handler.Raise(null, EventArgs.Empty);
        }

        public static void Raise(this EventHandler handler, object sender)
        {
            handler.Raise(sender, EventArgs.Empty);
        }

        public static void Raise(this EventHandler handler, EventArgs args)
        {
            handler.Raise(null, args);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            // A null handler arrives here as an ordinary argument, since this is an extension
            // call, and nothing is invoked.
            if (handler != null) { handler(sender, args); }
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null) { handler(sender, args); }
        }

    }
}
