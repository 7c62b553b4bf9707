using System.Windows.Controls;

namespace MelveDor
{
    /// <summary>
    /// Interaction logic for ACREquationEditor.xaml
    /// </summary>
    public partial class ACREquationEditor : UserControl
    {
        public ACREquationEditor()
        {
            // Named elements such as mainTabControl stay null until this runs.
            InitializeComponent();
        }
    }
}
