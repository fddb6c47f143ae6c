/*
 * Declares an Editor subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace BraneTec.Common.Renderers
{
    public class RennovanEditor : Editor
    {
        public RennovanEditor()
        { }
    }
}
