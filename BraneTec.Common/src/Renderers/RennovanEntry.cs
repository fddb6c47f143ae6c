/*
 * Declares an Entry subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace BraneTec.Common.Renderers
{
    public class RennovanEntry : Entry
    {
        public RennovanEntry()
        { }
    }
}
