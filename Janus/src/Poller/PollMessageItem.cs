/*
 * Poll queue entry that binds a message to a tag, priority and repeat mode. The Poller matches
 * entries by tag for replacement and removal, and rewrites Repeat when it retires a single-shot
 * entry.
 */
using System;

namespace Janus.Poller
{
    public class PollMessageItem
	{
		public Janus.MessageHandler.MessageItem Msg {get ; set ;}
		public string Tag {get ; set ;}
		public int Priority {get ; set ;}
		public int Repeat {get ; set ;}
		
		public PollMessageItem (MessageHandler.MessageItem messageItem, string tag, int priority, int repeat)
		{
			Msg = messageItem;
			Tag = tag;
			Priority = priority;
			Repeat = repeat;
		}

		public override string ToString ()
		{
			return String.Format("Tag : {0} - Repeat : {1}", Tag, Repeat);
		}

	}

}
