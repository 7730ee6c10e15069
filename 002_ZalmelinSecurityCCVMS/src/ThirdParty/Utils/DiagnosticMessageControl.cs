/*
 * Shows diagnostic messages in a details-mode ListView with the newest row on top. It keeps every
 * accepted message in a bounded list and the subset that passes the show filter in a second list.
 * Append runs under a lock from any thread: it drops messages that match the delete filter,
 * recycles the oldest entry at Capacity and posts row changes to the UI thread through the thread
 * pool. ApplyFilter recomputes both lists after the filters change, and ReloadMessages then
 * rebuilds every row from the filtered list. Create must run once before any messages are kept.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;
using System.Reflection;

namespace Zalmelin.Security.CCVMS.ThirdParty.Utils
{
	internal class DiagnosticMessageControl : ListView
    {
        // keep a copy of all messages, which may not be seen until they matches filters
        List<DiagnosticMessage> _messages;

        // messages matches display filter
        List<DiagnosticMessage> _filtered;

        // column sorter
        ListViewColumnSorter _columnSorter;

        // maximum number of items before recycle entries
        public int Capacity { get; set; }

        /// <summary>
        /// Both filters are tested per message with Validate, and a null or empty filter is treated
        /// as absent.
        /// </summary>
        public MessageFilter FilterShowMatched { get; set; }
        public MessageFilter FilterDeleteMatched { get; set; }

        // Stop appending new messages
        public bool Pause { get; set; }

        /// <summary>
        /// Guards _messages and _filtered, which Append, Create, ReloadMessages and ApplyFilter
        /// change or read from different threads.
        /// </summary>
        private object _locker = new object();

        public DiagnosticMessageControl()
        {
            // With the default of 100000, the 100001st accepted message pushes out the oldest one.
            this.Capacity = 100000;
            this.Pause = false;
            this.View = View.Details;
            // The column order matches the SubItems order in DisplayOne, so a clicked column index
            // is also the subitem index that ListViewColumnSorter compares.
            this.Columns.Add("Time", 140);
            this.Columns.Add("Thread", 40);
            this.Columns.Add("Type", 80);
            this.Columns.Add("Message",1000);
           

            // Create an instance of a ListView column sorter and assign it 
            // to the ListView control.
            _columnSorter = new ListViewColumnSorter();
            this.ListViewItemSorter = _columnSorter;
            // A click on the current sort column flips its direction, and a click on another
            // column sorts that column ascending. The comparison uses cell text, so Time sorts by
            // its dd-MM string, which puts the day ahead of the month.
            this.ColumnClick += (sender,e) =>
            {
                if (e.Column == _columnSorter.SortColumn)
                {
                    // Reverse the current sort direction for this column.
                    if (_columnSorter.Order == SortOrder.Ascending)
                    {
                        _columnSorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        _columnSorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Set the column number that is to be sorted; default to ascending.
                    _columnSorter.SortColumn = e.Column;
                    _columnSorter.Order = SortOrder.Ascending;
                }

                // Perform the sort with these new sort options.
                this.Sort();
                // Updates the header arrow to show the new column and direction.
                ListViewExtensions.SetSortIcon(this, _columnSorter.SortColumn, _columnSorter.Order);

            };
        }

        private void OnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            if (this._filtered == null)
                return;
            if (this._filtered.Count <= e.ItemIndex)
                return;

            DiagnosticMessage message = this._filtered[e.ItemIndex];
            ListViewItem lvi = new ListViewItem(message.Time.ToString("dd-MM HH:mm:ss.fff"), 0);
            lvi.BackColor = message.BackColor;
            lvi.SubItems.Add(message.ThreadId.ToString());
            lvi.SubItems.Add(message.Type.ToString());
            lvi.SubItems.Add(message.Message);
            e.Item = lvi;
        }
        // Create a new message queue
        public void Create()
        {
            // A second call throws, so the lists are created only once. Until then, Append drops
            // every message.
            if (this._messages != null)
                throw new InvalidOperationException("message queue exists");
            lock (this._locker)
            {
                this._messages = new List<DiagnosticMessage>();
                this._filtered = new List<DiagnosticMessage>();
            }
        }


        // Append a new message to message queue
        public void Append(DiagnosticMessage message)
        {
            lock (this._locker)
            {
                // Messages are dropped here before Create has run, and just below when a non-empty
                // delete filter validates them, meaning they meet every condition that filter
                // sets.
                if (this._messages == null)
                    return;

                // just drop it if matches all delete filters
                if (this.FilterDeleteMatched != null && !this.FilterDeleteMatched.IsEmpty && this.FilterDeleteMatched.Validate(message))
                    return;

                // Example with Capacity 3 and messages a, b, c: appending d removes a, leaving b,
                // c, d. The check uses equality and trims one entry per append.
                if (this.Capacity == this._messages.Count)
                {
                    var first = this._messages[0];

                    // The oldest message also leaves the filtered list, and its row is removed
                    // later on the UI thread.
                    if (this._filtered != null && this._filtered.Count > 0 && this._filtered.Contains(first))
                    {
                        // remove the first if it is in displayed messages
                        this._filtered.Remove(first);

                        // and its row from the view
                        ThreadPool.QueueUserWorkItem((obj) =>
                        {
                            // Marshals to the UI thread when the pool thread is not that thread.
                            // Posting through the pool means Append does not wait on the UI thread
                            // while it holds _locker.
                            if (this.InvokeRequired)
                            {
                                this.Invoke((MethodInvoker)delegate()
                                {
                                    RemoveOne(first);
                                });
                            }
                            else
                            {
                                RemoveOne(first);
                            }
                        });
                    }

                    // recycle first message if reach queue's capacity
                    this._messages.RemoveAt(0);
                }
                   
                // append message
                this._messages.Add(message);

                // A null or empty show filter shows every kept message.
                if (this.FilterShowMatched == null || this.FilterShowMatched.IsEmpty || this.FilterShowMatched.Validate(message))
                {
                    // if a new message matches display filter, append to end
                    this._filtered.Add(message);

                    //display in view
                    ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)delegate()
                            {
                                DisplayOne(message);
                                // Header text such as "Message - 12 matched, 40 in total" gives
                                // the sizes of the filtered list and the kept list.
                                Columns[3].Text = string.Format("Message - {0} matched, {1} in total", _filtered.Count, _messages.Count);
                            });
                        }
                        else
                        {
                            DisplayOne(message);
                            Columns[3].Text = string.Format("Message - {0} matched, {1} in total", _filtered.Count, _messages.Count);
                        }
                    });
                }
            }

        } // Append

        // Display one item
        private void DisplayOne(DiagnosticMessage message)
        {
            // While paused, the message is still stored in both lists and only its row is skipped.
            // It appears once ReloadMessages or ApplyFilter runs after Pause is cleared.
            if (this.Pause)
                return; 
            // Time is kept in UTC and shown in local time.
            ListViewItem item = new ListViewItem(message.Time.ToLocalTime().ToString("dd-MM HH:mm:ss.fff"), 0);
            item.ForeColor = message.ForeColor;
            item.BackColor = message.BackColor;
            item.SubItems.Add(message.ThreadId.ToString());
            item.SubItems.Add(message.Type.ToString());
            item.SubItems.Add(message.Message);
            // The Tag links the row back to its message, so RemoveOne can find the row.
            item.Tag = message;
            Items.Insert(0, item);
        }

        // Remove the item of one message
        private void RemoveOne(DiagnosticMessage message)
        {
            // The oldest messages are recycled, and unsorted they are at the bottom.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                // Tag is typed as object, so this compares references, and only the row made for
                // this exact message instance matches. The first match from the bottom is the one
                // removed.
                if (Items[i].Tag == message)
                {
                    Items.RemoveAt(i);
                    break;
                }
            }
        }


        /// <summary>
        /// Does nothing while paused. Otherwise it clears and rebuilds every row under _locker.
        /// </summary>
        public void ReloadMessages()
        {
            if (this.Pause)
                return;
            UIHelper.SuspendDrawing(this, () =>
            {
                lock (this._locker)
                {
                    Items.Clear();
                    // Walking from oldest to newest and inserting each row at the top leaves the
                    // newest row first, the same order that live appends produce.
                    foreach (var m in this._filtered)
                    {
                        DisplayOne(m);
                    }
                    Columns[3].Text = string.Format("Message - {0} matched, {1} in total", _filtered.Count, _messages.Count);
                }
            }); 

        }


        /// <summary>
        /// The delete filter removes matching messages from _messages for good, so clearing that
        /// filter later does not bring them back. The show filter only chooses which kept messages
        /// go into _filtered. Example: with 10 kept, a delete filter matching 3 and a show filter
        /// matching 2 of the rest, the header reads 2 matched, 7 in total.
        /// </summary>
        public void ApplyFilter()
        {
            lock (this._locker)
            {
                if (this.FilterDeleteMatched != null && !this.FilterDeleteMatched.IsEmpty)
                {
                    this._messages = (from m in this._messages
                                                where !this.FilterDeleteMatched.Validate(m)
                                                select m).ToList<DiagnosticMessage>();
                    this._filtered = new List<DiagnosticMessage>(this._messages);
                }

                if (this.FilterShowMatched != null && !this.FilterShowMatched.IsEmpty)
                {
                    this._filtered = (from m in this._messages
                                      where this.FilterShowMatched.Validate(m)
                                      select m).ToList<DiagnosticMessage>();
                }
                else
                {
                    // with no show filter every message is shown
                    this._filtered = new List<DiagnosticMessage>(this._messages);
                }
            }  // lock

            // Called after the lock is released, because ReloadMessages takes _locker itself.
            ReloadMessages();
        }


    } // DiagnosticMessageControl



} // end of namespace
