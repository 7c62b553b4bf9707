using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ACR.JR2K
{
    /// <summary>
    /// One notice shown in the MessageWindow; Id is given as it is added.
    /// </summary>
    public class Memofication : ContentControl
    {
        public int Id { get; set; }
    }

    public class Memofications : ObservableCollection<Memofication> { }
}
