/*
 * Builds a WPF BitmapPalette of colorTotal entries. Every entry is transparent except the
 * positions in indices, which take colorsToAssign in order.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Factories
{
    public class ColorPaletteFactory
    {
        public static BitmapPalette CreateBitmapPalette(Color[] colorsToAssign, int[] indices, int colorTotal)
        {
            var colors = Enumerable.Repeat(Colors.Transparent, colorTotal).ToArray();
            int index = 0;
            // indices[k] receives colorsToAssign[k]. For example, indices {2,0} with {red, blue}
            // and total 3 gives blue, transparent, red. A repeated index keeps its last color.
            foreach (int i in indices)
            {
                colors[i] = colorsToAssign[index];
                index++;
            }
            return new BitmapPalette(colors);
        }
    }
}
