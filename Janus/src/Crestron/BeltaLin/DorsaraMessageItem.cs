/*
 * Puts a typed callback, taking a string, an int and an HTTPReq, into a private wrapper held in
 * the base ResponseHandler. New items use single tag blocking and a timeout of 10000.
 */
using Janus.MessageHandler;
using System;

namespace Janus.Crestron.BeltaLin
{
    internal class DorsaraMessageItem : MessageItem
    {
        public Action<string, int, Janus.Comms.HTTPReq> Handler
        {
            get
            {
                // This unwraps the callback that the constructors stored in ResponseHandler.
                return (ResponseHandler as HandlerWrapper).Action;
            }
        }

        public DorsaraMessageItem(Janus.Comms.HTTPReq req, string tag,  Action<string, int, Janus.Comms.HTTPReq> responseHandler)
            : base(req, tag, BlockTagsType.SINGLE , 10000, new HandlerWrapper(responseHandler))
        {
        }

        /// <summary>
        /// The copy passes priority 0, does not carry InhibitTimer, and shares the same wrapper and
        /// request objects.
        /// </summary>
        public DorsaraMessageItem(DorsaraMessageItem messageItem)
            : base(messageItem.Message, messageItem.Tag, messageItem.TagBlock, messageItem.Timeout,
                   messageItem.ResponseHandler, messageItem.Retries, 0)
        {
        }

        public override object Clone()
        {
            // Clone is overridden so that a copy keeps this type and Handler still unwraps its
            // callback.
            return new DorsaraMessageItem(this);
        }

        private class HandlerWrapper
        {
            public Action<string, int, Janus.Comms.HTTPReq> Action;
            public HandlerWrapper(Action<string, int, Janus.Comms.HTTPReq> action)
            {
                Action = action;
            }
        }
    }
}
