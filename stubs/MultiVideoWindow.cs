// Stand-in for the host program's video library (VideoRealLib): video devices are not rebuilt,
// the video window is a plain window titled with the video's uri.
using System.Windows;

namespace VideoRealLib.VideoCore.Controls
{
    public class MultiVideoWindow : Window
    {
        public MultiVideoWindow(string uri)
        {
            Title = uri;
            Width = 640;
            Height = 480;
        }
    }
}
