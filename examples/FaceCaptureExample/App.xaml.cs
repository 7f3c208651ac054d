using System.Windows;

namespace FaceCaptureExample
{
    public partial class App : Application
    {
    }
}
