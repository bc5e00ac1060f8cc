using System;
using System.Windows.Forms;

namespace ObleNex.DraveRel.UI
{
    /// <summary>
    /// The popup window with a camera's live video. Skeleton: filled by issue 5.
    /// </summary>
    public class ImageStream : Form
    {
        public ImageStream(Finder finder, Camera camera)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
