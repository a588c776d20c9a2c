// Stand-in for the other version's hidden-string reader (src/App/Imaging reads its texts through
// PackedStringReader.ReadString(n)). It decodes nothing: every hidden string reads as an empty string.
namespace Mosaic
{
    static class PackedStringReader
    {
        public static string ReadString(int index)
        {
            return "";
        }
    }
}
