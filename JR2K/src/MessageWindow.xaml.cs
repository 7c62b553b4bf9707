/*
 * Shows a popup window near the bottom-right of the work area that lists at most four memos
 * through the bound Memos list and holds any extra memos in a private buffer. AddMemo and
 * RemoveMemo move the work onto the window's dispatcher thread, so both lists change only on the
 * UI thread. Each added memo gets a rising Id, and when a removal frees a place the first buffered
 * memo moves up. The window hides once no memo is shown. A size-change handler removes a memo when
 * its grid collapses to zero height, finding it by the Id kept in the grid's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ACR.JR2K
{
    public partial class MessageWindow : Window
    {
        #region Fields

        /// <summary>
        /// With four memos already shown, Count + 1 is 5, so a fifth memo goes to the buffer.
        /// </summary>
        private const byte MAX_MEMOFICATIONS = 4;
        /// <summary>
        /// This counter is incremented on each add and never reset, so Ids differ between memos
        /// added to the same window.
        /// </summary>
        private int zz_IdCounter = 0;

        private readonly Memofications zz_BufferedMemos = new Memofications();

        #endregion

        #region PublicMembers

        public MessageWindow()
        {
            InitializeComponent();
            // Field initializers run before the constructor body, so Memos is already created when
            // it is bound here.
            MemoficationsControl.DataContext = Memos;

            // The window is placed 360 units up from the work-area bottom and 360 units left of
            // its right edge.
            Top = SystemParameters.WorkArea.Bottom - 360;
            Left = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width - 360;
        }

        public Memofications Memos = new Memofications();

        public void AddMemo(Memofication aa_Memofication)
        {
            // On the UI thread the memo is added directly; from any other thread, Invoke blocks
            // the caller until the add has run on the UI thread.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                AddMemoDispatched(aa_Memofication);
            }
            else
            {
                Dispatcher.Invoke(new Action(
                    () => { AddMemoDispatched(aa_Memofication); }
                ));
            }
        }

        private void AddMemoDispatched(Memofication aa_Memofication)
        {
            try
            {
                // The Id is assigned before the memo is placed, so buffered memos carry an Id too.
                aa_Memofication.Id = zz_IdCounter++;

                if (Memos.Count + 1 > MAX_MEMOFICATIONS) { zz_BufferedMemos.Add(aa_Memofication); }
                else { Memos.Add(aa_Memofication); }

                // Show runs only while at least one memo is listed and the window is not active.
                if (Memos.Count > 0 && !IsActive) { Show(); }
            }
            catch (Exception) { }
        }

        public void RemoveMemo(Memofication aa_Memofication)
        {
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                RemoveMemoDispatched(aa_Memofication);
            }
            else
            {
                Dispatcher.Invoke(new Action(
                    () => { RemoveMemoDispatched(aa_Memofication); }
                ));
            }
        }

        private void RemoveMemoDispatched(Memofication aa_Memofication)
        {
            try
            {
                if (Memos.Contains(aa_Memofication)) { Memos.Remove(aa_Memofication); }
                else { zz_BufferedMemos.Remove(aa_Memofication); }
                // A buffered memo moves up only into a free place among the four shown.
                if (zz_BufferedMemos.Count > 0 && Memos.Count < MAX_MEMOFICATIONS)
                {
                    Memos.Add(zz_BufferedMemos[0]);
                    zz_BufferedMemos.RemoveAt(0);
                }

                if (Memos.Count < 1) { Hide(); }
            }
            catch (Exception) { }
        }

        #endregion

        #region Event Handlers

        private void MemoWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Height != 0) { return; }

                var grid = sender as Grid;
                // Tag holds the memo Id as text; a failed parse or no matching memo throws, and
                // the catch discards it.
                RemoveMemo(Memos.First(n => n.Id == int.Parse(grid.Tag.ToString())));
            }
            catch (Exception) { }
        }

        #endregion
    }
}
