/*
 * Holds one queued message: the payload, the response tag and where it is written, a timeout, a
 * retry count, a priority, and a response handler of any type. Every overload passes its values to
 * the seven-argument constructor, which fills the unset ones with a null tag, BlockTagsType.NONE,
 * -1 timeout, -1 retries, priority 0 and a null handler. Clone goes through the copy constructor,
 * and subclasses override it. markAsQueued stamps the current time so that getQueueAge can report
 * the seconds spent waiting.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net;
using Janus.Debug;
using Crestron.SimplSharp;        

namespace Janus.MessageHandler
{
    public class MessageItem : ICloneable
    {
        public bool InhibitTimer = false;

        // the object to be passed to "jsonMessage"
        public Object Message { get; set; }

        // the tag used for responses
        public string Tag { get; set; }
        public int Timeout { get; set; }

        // where should the Tag be written into the message
        public BlockTagsType TagBlock { get; set; }


        // the function to call when the response arrives back
        public object ResponseHandler { get; set; }
        /// <summary>
        /// This is a typed view of ResponseHandler: it reads null when the handler is any other
        /// type, and setting it replaces the handler.
        /// </summary>
        public Dictionary<string, Action<string>> ResponseExpectedWithFunction
        {
            get { return ResponseHandler as Dictionary<string, Action<string>>; }
            set { ResponseHandler = value; }
        }
        /// <summary>
        /// -1 is the default used by the overloads when no retry count is given.
        /// </summary>
        public int Retries = -1;
        public int Priority { get; set; }

        /// <summary>
        /// -1 means the item has not been marked as queued; getQueueAge checks for a negative
        /// value.
        /// </summary>
        private long _queueTimestamp = -1;

        public MessageItem()
        {
        }

        public MessageItem(object message, string tag, BlockTagsType position, int timeout,
            object responseHandler, int retries, int priority)
        {
            Message = message;
            Tag = tag;
            TagBlock = position;
            ResponseHandler = responseHandler;
            Retries = retries;
            Priority = priority;
            Timeout = timeout;
        }

        /// <summary>
        /// Copy constructor; Priority is reset to 0 and the queue timestamp is not copied, so a
        /// clone reports age 0 until marked again. InhibitTimer is kept.
        /// </summary>
        public MessageItem(MessageItem messageItem)
            : this(messageItem.Message, messageItem.Tag, messageItem.TagBlock, messageItem.Timeout,
                   messageItem.ResponseHandler, messageItem.Retries, 0)
        {
            InhibitTimer = messageItem.InhibitTimer;
        }

        public MessageItem(Object message)
            : this(message, null, BlockTagsType.NONE, -1, null, -1, 0)
        {
        }

        public MessageItem(Object message, int timeout)
            : this(message, null, BlockTagsType.NONE, timeout, null, -1, 0)
        {
        }

        public MessageItem(Object message, int timeout, int retries)
            : this(message, null, BlockTagsType.NONE, timeout, null, retries, 0)
        {
        }

        public MessageItem(Object message, string tag)
            : this(message, tag, BlockTagsType.NONE, -1, null, -1, 0)
        {
        }

        public MessageItem(Object message, string tag, int timeout)
            : this(message, tag, BlockTagsType.NONE, timeout, null, -1, 0)
        {
        }

        public MessageItem(Object message, string tag, int timeout, int retries)
            : this(message, tag, BlockTagsType.NONE, timeout, null, retries, 0)
        {
        }

        public MessageItem(Object message, string tag, BlockTagsType position, int timeout)
            : this(message, tag, position, timeout, null, -1, 0)
        {
        }

        public MessageItem(Object message, string tag, BlockTagsType position, int timeout, int retries)
            : this(message, tag, position, timeout, null, retries, 0)
        {
        }

        public MessageItem(Object message, string tag, BlockTagsType position, int timeout, int retries, int priority)
            : this(message, tag, position, timeout, null, retries, priority)
        {
        }

        public MessageItem(Object message, string tag, BlockTagsType position, int timeout, object responseHandler)
            : this(message, tag, position, timeout, responseHandler, -1, 0)
        {
        }

        public MessageItem(Object message, object responseHandler)
            : this(message, null, BlockTagsType.NONE, -1, responseHandler, -1, 0)
        {
        }

        /// <summary>
        /// A shallow copy: Message and ResponseHandler are the same object references in the clone.
        /// </summary>
        public virtual object Clone()
        {
            return new MessageItem(this);
        }

        /// <summary>
        /// Calling this again restarts the age from the current time.
        /// </summary>
        public void markAsQueued()
        {
            _queueTimestamp = DateTime.Now.Ticks;
        }

        public long getQueueAge()
        {
            // Means queued item wasn't marked as queued when it's actually queued
            if (_queueTimestamp < 0)
            {
                return 0;
            }
            else
            {
                // Integer division truncates to whole seconds; for example, 25,000,000 elapsed
                // ticks divided by TicksPerSecond (10,000,000) gives 2.
                return (DateTime.Now.Ticks - _queueTimestamp) / TimeSpan.TicksPerSecond;
            }
        }
    }
}
