using System.Collections.ObjectModel;

namespace ACR.JR2K
{
    /// <summary>
    /// An ObservableCollection that drops its oldest items so Count never exceeds MaxCollectionSize.
    /// </summary>
    public class FixedSizeObservableCollection<T> : ObservableCollection<T>
    {
        private int _maxCollectionSize;

        public FixedSizeObservableCollection(int maxCollectionSize)
        {
            _maxCollectionSize = maxCollectionSize;
        }

        public int MaxCollectionSize
        {
            get { return _maxCollectionSize; }
            set
            {
                _maxCollectionSize = value;
                TrimToSize();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            TrimToSize();
        }

        private void TrimToSize()
        {
            while (Count > _maxCollectionSize && Count > 0)
            {
                RemoveAt(0);
            }
        }
    }
}
