using System.Windows;
using System.Windows.Controls;
using Aurora;

namespace AuroraLight.View
{
    /// <summary>
    /// UCLight.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLight : UserControl
    {
        UCLightViewModel viewmodel;
        public UCLight()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The aurora argument is not used. DataContext is set to a field that this class never
        /// assigns.
        /// </summary>
        public void SetDataContext(IAuroraEnvironment aurora)
        {
            DataContext = viewmodel;
        }
    }
}
