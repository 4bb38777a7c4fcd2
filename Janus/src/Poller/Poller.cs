/*
 * Round-robin poll scheduler over two queues, high (index 0) and low (index 1), each paired with a
 * PollData cursor. Add, Remove and ChangeMessageRepeatMode edit the queues while keeping each
 * cursor's Index, LastIndex and Retired count consistent. GetNextPollMessages picks a queue by
 * weighting and has _nextItem advance that queue's cursor past retired entries. A poll cycle ends
 * when every queue has reached its LastIndex or has no active entries; _checkCycleComplete then
 * moves each LastIndex to the current position, and PollCycleComplete reports the finished cycle
 * once. A shared lock guards the editing and polling methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Janus.Debug;
using Janus.Utils;

namespace Janus.Poller
{
	public class Poller
	{
		protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(Poller).FullName);

		/// <summary>
		/// The priorities double as indexes into the queue and cursor arrays, so only 0 and 1 are
		/// valid.
		/// </summary>
		public static int PRIORITY_HIGH = 0 ;
		public static int PRIORITY_LOW = 1 ;

		/// <summary>
		/// One list per priority; entries whose Repeat is POLL_DISABLE stay in the list but are
		/// skipped and counted in Retired.
		/// </summary>
		private List<PollMessageItem>[] _pollQueue = new List<PollMessageItem>[] { new List<PollMessageItem> (), new List<PollMessageItem> () };
		private PollData[] _pollData = new PollData[] { new PollData (), new PollData () };

		private int _standardWeighting = 10; //Number of high consecutive polls before low polling
		private int _weighting = 1;         //Allow initial weighting for faster poll cycle
		/// <summary>
		/// Counts consecutive polls taken from the high queue since the last low poll; it is
		/// compared with _weighting to decide when a low poll is due.
		/// </summary>
		private int _highCount;

		/// <summary>
		/// Set when a poll cycle finishes, and read and cleared by PollCycleComplete.
		/// </summary>
		private bool _pollCycleComplete;

		/// <summary>
		/// When set, a high-queue turn returns the active high entries from the first slot up to
		/// the queue's cycle end in one list, instead of a single entry.
		/// </summary>
		private bool _pollAllHigh;

		/// <summary>
		/// Repeat modes: DISABLE keeps an entry queued but skipped, SINGLE polls it once and then
		/// retires it, and REPEAT or any other value polls it on every pass.
		/// </summary>
		public static int POLL_DISABLE = 1;
		public static int POLL_SINGLE = 2;
		public static int POLL_REPEAT = 3;

        /// <summary>
        /// Counts all entries, including retired ones.
        /// </summary>
        public int Count
        {
            get
            {
                return (_pollQueue[PRIORITY_HIGH].Count + _pollQueue[PRIORITY_LOW].Count);
            }
        }

        /// <summary>
        /// Held by every queue-editing and polling method and released in a finally block.
        /// </summary>
        private Sync _pollerLock = new Sync();

		public Poller ()
		{

		}

		public Poller (int standardWeighting, int initialWeighting)
            : this(standardWeighting, initialWeighting, false)
		{

		}

		/// <summary>
		/// A zero standardWeighting keeps the default of 10, and a zero initialWeighting becomes 1;
		/// the initial weighting applies only until the first cycle completes.
		/// </summary>
		public Poller (int standardWeighting, int initialWeighting, bool pollAllHigh)
		{ 
			_standardWeighting = standardWeighting == 0 ? _standardWeighting : standardWeighting;
			initialWeighting = (initialWeighting == 0) ? 1 : initialWeighting;
			_weighting = initialWeighting;
			_pollAllHigh = pollAllHigh;
		}

        /// <summary>
        /// Resets both cursors to their empty state, so the next Add treats the queue as being at
        /// its end.
        /// </summary>
        public void Clear ()
        {
            try
            {
                _pollerLock.Lock();

                DBG.d("Clear : Removing all items");

                for (int i = PRIORITY_HIGH; i <= PRIORITY_LOW; i++)
                {
                    _pollQueue[i].Clear();
                    _pollData[i].Index = -1;
                    _pollData[i].LastIndex = -1;
                    _pollData[i].Retired = 0;
                    _pollData[i].DoneAll = false;
                }
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Poller.Clear: catch threadsafe exception  ::  {0}", e.ToString()));
            }
            finally
            {
                _pollerLock.Unlock();
            }
        }

        /// <summary>
        /// A null tag removes every entry from both queues; otherwise every entry with a matching
        /// tag is removed.
        /// </summary>
        public void Remove (string tag)
		{
            try
            {
                _pollerLock.Lock();

                DBG.d(String.Format("Clear : Removing {0}", tag));

                for (int i = PRIORITY_HIGH; i <= PRIORITY_LOW; i++)
                {
                    var q = _pollQueue[i];
                    var data = _pollData[i];

                    int j = 0;
                    // j advances only past kept entries, because after RemoveAt the next entry
                    // slides into slot j.
                    while (j < q.Count())
                    {
                        PollMessageItem mi = q[j];
                        if ((tag != null) && (mi.Tag != tag))
                        {
                            j++;
                            continue;
                        }

                        // Keeps Retired equal to the number of disabled entries still in the
                        // queue.
                        if (mi.Repeat == POLL_DISABLE)
                        {
                            data.Retired--;
                        }

                        q.RemoveAt(j);

                        // Positions at or after the removed slot shift down by one so the cursors
                        // keep referring to the same entries. For example, Index 3 becomes 2 when
                        // slot 1 is removed. An Index equal to the removed slot steps back, so the
                        // next advance lands on the entry that moved into that slot.
                        if (data.Index >= j && data.Index >= 0) { data.Index--; }
                        if (data.LastIndex >= j && data.LastIndex >= 0) { data.LastIndex--; }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Poller.Remove: catch threadsafe exception  ::  {0}", e.ToString()));
            }
            finally
            {
                _pollerLock.Unlock();
            }
		}

        /// <summary>
        /// Changes the repeat mode of the first entry with this tag in one queue, and adjusts
        /// Retired only when the entry moves into or out of POLL_DISABLE. A priority outside 0–1
        /// throws inside the try and is reported as false.
        /// </summary>
        public bool ChangeMessageRepeatMode(string tag, int priority, int newMode)
        {
            bool success = false;
            try
            {
                _pollerLock.Lock();

                DBG.d(String.Format("ChangeMessageRepeatMode : Tag {0} - {1}", tag, newMode));

                int idx = _pollQueue[priority].FindIndex(m => m.Tag == tag);
                if (idx != -1)
                {
                    PollMessageItem item = _pollQueue[priority][idx];
                    if (item.Repeat == POLL_DISABLE && newMode != POLL_DISABLE)
                    {
                        _pollData[priority].Retired--;
                    }
                    else if (item.Repeat != POLL_DISABLE && newMode == POLL_DISABLE)
                    {
                        _pollData[priority].Retired++;
                    }

                    item.Repeat = newMode;

                    DBG.d(String.Format("ChangeMessageRepeatMode : Done : Tag {0}", tag));
                    success = true;
                }
                else
                {
                    DBG.d(String.Format("ChangeMessageRepeatMode : Failed : Could not find Tag: {0}", tag));
                }
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Poller.ChangeMessageRepeatMode: catch threadsafe exception  ::  {0}", e.ToString()));
                success = false;
            }
            finally
            {
                _pollerLock.Unlock();
            }
            return success;
        }

        public bool ChangeMessageRepeatMode(string tag, int newMode)
        {
            // Both queues are always tried, because each call runs before the results are
            // combined; the result is true if either queue held the tag.
            bool h = ChangeMessageRepeatMode(tag, PRIORITY_HIGH, newMode);
            bool l = ChangeMessageRepeatMode(tag, PRIORITY_LOW, newMode);

            return h || l;
        }

        public int HighPriorityQueueCount ()
		{
			return _pollQueue[PRIORITY_HIGH].Count;
		}
		public int LowPriorityQueueCount ()
		{
			return _pollQueue[PRIORITY_LOW].Count;
        }

        public void Add(Janus.MessageHandler.MessageItem messageItem, string tag, int priority, int repeat)
        {
            // Out-of-range priorities are clamped; for example, 5 becomes PRIORITY_LOW and -1
            // becomes PRIORITY_HIGH.
            if (priority < PRIORITY_HIGH) priority = PRIORITY_HIGH;
            else if (priority > PRIORITY_LOW) priority = PRIORITY_LOW;

            try
            {
                _pollerLock.Lock();

                var q = _pollQueue[priority];
                var data = _pollData[priority];

                var pmi = new PollMessageItem(messageItem, tag, priority, repeat);
                // An entry with the same tag is replaced: the old entry is removed and the new one
                // is appended at the end.
                int oldIndex = q.FindIndex(m => m.Tag == pmi.Tag);
                // Taken before any removal. If the cycle end sits on the last entry, it moves to
                // the appended entry so that entry is polled in the current cycle. An empty queue
                // has LastIndex -1 and Count 0, so the first Add sets LastIndex to 0.
                bool atEnd = (data.LastIndex == q.Count() - 1);
                
                if (oldIndex >= 0)
                {
                    PollMessageItem p = q[oldIndex];
                    DBG.d("Add : Queue Contains " + pmi.Tag + " - Removing Item from Queue and adding New Item");

                    if (p.Repeat == POLL_DISABLE)
                    {
                        data.Retired--;
                    }

                    q.RemoveAt(oldIndex);

                    // Applies the same cursor shift as Remove.
                    if (data.Index >= oldIndex && data.Index >= 0) { data.Index--; }
                    if (data.LastIndex >= oldIndex && data.LastIndex >= 0) { data.LastIndex--; }
                }

                q.Add(pmi);
                if (repeat == POLL_DISABLE) data.Retired++;

                if (atEnd)
                {
                    data.LastIndex = (q.Count() - 1);
                }
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Poller.Add: catch threadsafe exception  ::  {0}", e.ToString()));
            }
            finally
            {
                _pollerLock.Unlock();
            }
		}

        /// <summary>
        /// Turns off all-high mode for this one call so that at most one entry is returned; the
        /// result is null when nothing was due.
        /// </summary>
        public PollMessageItem GetNextPollMessage()
        {
            bool pollAllHigh = _pollAllHigh;
            _pollAllHigh = false;

            var l = GetNextPollMessages();

            _pollAllHigh = pollAllHigh;
            return (l.Count() == 0) ? null : l[0];
        }

        public List<PollMessageItem> GetNextPollMessages()
        {
            try
            {
                _pollerLock.Lock();

                var q = _pollQueue[PRIORITY_HIGH];
                var data = _pollData[PRIORITY_HIGH];

                int useQueue;

                // The high queue is chosen when the low queue is empty, or when high has active
                // entries and fewer than _weighting high polls have run in a row. With a weighting
                // of 10 this gives ten high polls and then one low poll, and the low poll resets
                // _highCount.
                if (_pollQueue[PRIORITY_LOW].Count == 0 || (q.Count() - data.Retired > 0 && _highCount < _weighting))
                {
                    useQueue = PRIORITY_HIGH;
                }
                else
                {
                    useQueue = PRIORITY_LOW;
                }

                List<PollMessageItem> res = new List<PollMessageItem>();
                bool cycleComplete = false;

                q = _pollQueue[useQueue];
                data = _pollData[useQueue];

                // Restarts the high cursor from the first slot and keeps taking entries until the
                // queue reaches its LastIndex. The loop also stops on cycleComplete, because a
                // completed cycle clears DoneAll again.
                if (useQueue == PRIORITY_HIGH && _pollAllHigh)
                {
                    data.Index = -1;
                    data.DoneAll = false;

                    do
                    {
                        bool completed;
                        var item = _nextItem(q, data, out completed);

                        if (item != null)
                        {
                            res.Add(item);
                        }

                        cycleComplete = cycleComplete || completed;

                    } while ((!data.DoneAll) && (!cycleComplete));

                    _highCount++;
                }
                else
                {
                    bool completed;
                    var item = _nextItem(q, data, out completed);

                    if (item != null)
                    {
                        res.Add(item);
                    }

                    cycleComplete = completed;

                    // A low poll resets the run of high polls, and a high poll extends it.
                    if (useQueue == PRIORITY_LOW)
                    {
                        _highCount = 0;
                    }
                    else
                    {
                        _highCount++;
                    }
                }


                // After the first full cycle, the standard weighting replaces the initial one, and
                // nothing here sets it back.
                if (cycleComplete)
                {
                    _pollCycleComplete = true;
                    _weighting = _standardWeighting;
                }

                return res;
            }
            finally
            {
                _pollerLock.Unlock();
            }
        }

		/// <summary>
		/// Advances the cursor to the next active entry, wrapping from the last slot to 0, and
		/// reports through cycleComplete whether reaching that entry finished the cycle across both
		/// queues. Returns null only when the queue has no active entries.
		/// </summary>
		private PollMessageItem _nextItem (List<PollMessageItem> queue, PollData data, out bool cycleComplete)
		{
			PollMessageItem pmi = null;

			if (queue.Count () - data.Retired == 0)
			{
				cycleComplete = _checkCycleComplete ();
			}
			else
			{
				cycleComplete = false;

				do
				{
					// This loop ends because at least one entry here is not disabled.
					data.Index = (data.Index == queue.Count () - 1 ? 0 : data.Index + 1);
					pmi = queue [data.Index];
                  
					// Reaching LastIndex, or having no cycle end set yet (LastIndex -1), marks
					// this queue as done for the cycle.
					if (data.Index == data.LastIndex || data.LastIndex < 0)
					{
						data.DoneAll = true;
						cycleComplete = _checkCycleComplete ();                        
					}
				} while (pmi.Repeat == POLL_DISABLE);
			}

			// A single-shot entry is retired as soon as it is handed out.
			if (pmi != null && pmi.Repeat == POLL_SINGLE)
			{
				pmi.Repeat = POLL_DISABLE;
				data.Retired++;
				// If that was the last active entry, both cursors go back to -1, as in a fresh
				// queue.
				if (data.Retired == queue.Count ())
				{
					data.Index = -1;
					data.LastIndex = -1;
				}
				else if (data.Index == data.LastIndex)
				{   // Last poll done and we have retired the item, decrement LastIndex to last valid item
					// For example, with entry 0 active, entries 1 and 2 disabled, and entry 3 just
					// retired at LastIndex 3, Index steps back 3→2→1→0. LastIndex then becomes 0,
					// and the next advance wraps round to entry 0 and ends the cycle there.
					do
					{
						data.Index = data.Index > 0 ? data.Index - 1 : queue.Count () - 1;
					} while(queue [data.Index].Repeat == POLL_DISABLE);
					data.LastIndex = data.Index;
				}
			}

			DBG.v (
				"item: " + pmi + 
				" q.index: " + data.Index +
				" .lastIndex: " + data.LastIndex +
				" .retired: " + data.Retired +
				" .doneAll: " + data.DoneAll +
				" cycleComplete: " + cycleComplete);

			return pmi;
		}

		/// <summary>
		/// Returns true when each queue has either reached its LastIndex this cycle or has no
		/// active entries. In that case every queue's cycle end moves to its current Index and
		/// DoneAll is cleared, so the next cycle ends when each cursor comes back round to where it
		/// is now.
		/// </summary>
		private bool _checkCycleComplete ()
		{
			bool cycleComplete = true;

			for (int i = PRIORITY_HIGH; i <= PRIORITY_LOW; i++)
			{
				cycleComplete = cycleComplete &&
					(_pollData[i].DoneAll || (_pollQueue[i].Count () - _pollData[i].Retired == 0));
			}

			if (cycleComplete)
			{
				// no need to wait until all polls have finished, complete all queues to restart polling.
				for (int i = PRIORITY_HIGH; i <= PRIORITY_LOW; i++)
				{
					_pollData[i].LastIndex = _pollData[i].Index;
					_pollData[i].DoneAll = false;
				}
			}

			return cycleComplete;
		}

		/// <summary>
		/// Read-and-clear: a finished cycle is reported once, so two calls after a cycle ends
		/// return true and then false.
		/// </summary>
		public bool PollCycleComplete ()
		{
			bool res = _pollCycleComplete;
			_pollCycleComplete = false;
			return res;
		}

		/// <summary>
		/// Logs every entry of each non-empty queue, including retired ones, with its tag and
		/// repeat mode.
		/// </summary>
		public void Report ()
		{
			DBG.d ("Poll Queue Report");
			DBG.d ("-----------------");
			if (HighPriorityQueueCount () > 0)
			{
				DBG.d ("High Priority");
				var h = _pollQueue [PRIORITY_HIGH];
				h.ForEach (m => DBG.d (m.ToString ()));
			}
			if (LowPriorityQueueCount () > 0)
			{
				DBG.d ("Low Priority");
				var l = _pollQueue [PRIORITY_LOW];
				l.ForEach (m => DBG.d (m.ToString ()));
			}
		}
	}

	/// <summary>
	/// Per-queue cursor. Index is the slot last handed out (-1 before any), LastIndex is the slot
	/// that ends the current cycle (-1 when unset), Retired is the count of disabled entries, and
	/// DoneAll records whether this queue has reached LastIndex in the current cycle.
	/// </summary>
	internal class PollData
	{
		public int Index = -1;
		public int LastIndex = -1;
		public int Retired = 0; // no. of retired items - prevents scanning entire queues to determine if queue needs to be reset
		public bool DoneAll = false;
	}
}
