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
        /// Binds the panel to the light that the host's DeviceManager holds under deviceId.
        /// </summary>
        public void SetDataContext(IAuroraEnvironment aurora, string deviceId)
        {
            viewmodel = new UCLightViewModel(aurora, deviceId, 0);
            DataContext = viewmodel;
        }
    }
}
