using System.Runtime.Serialization;
using Xunit;

namespace Mosaic.Tests
{
    public class EdgeTests
    {
        private static byte[] Picture(int width, int height, int left, int top, int size, byte inside, byte outside)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte value = x >= left && x < left + size && y >= top && y < top + size ? inside : outside;
                    int i = (y * width + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = value;
                    pixels[i + 3] = 255;
                }
            }
            return pixels;
        }

        private static CannyEdgeDetector Detect(byte[] pixels, float high)
        {
            // Made without the constructor, whose other overload names a PresentationCore type.
            CannyEdgeDetector detector = (CannyEdgeDetector)FormatterServices.GetUninitializedObject(typeof(CannyEdgeDetector));
            detector.Detect(pixels, 40, 30, high, high - 5f, 5, 1f);
            return detector;
        }

        private static int CountEdges(CannyEdgeDetector detector, int left, int top, int right, int bottom)
        {
            int count = 0;
            for (int x = left; x < right; x++)
            {
                for (int y = top; y < bottom; y++)
                {
                    if (detector.edgeMap[x, y] == 255)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        [Fact]
        public void EdgesLieOnlyOnTheOutlineOfAShape()
        {
            CannyEdgeDetector detector = Detect(Picture(40, 30, 10, 8, 14, 255, 0), 240f);
            Assert.Equal(40, detector.ImageWidth);
            Assert.Equal(30, detector.ImageHeight);
            Assert.True(CountEdges(detector, 0, 0, 40, 30) > 40);
            Assert.Equal(0, CountEdges(detector, 13, 11, 21, 19));
            Assert.Equal(0, CountEdges(detector, 0, 0, 7, 30));
            Assert.Equal(0, CountEdges(detector, 27, 0, 40, 30));
            Assert.Equal(0, CountEdges(Detect(Picture(40, 30, 0, 0, 0, 0, 128), 40f), 0, 0, 40, 30));
        }

        [Fact]
        public void WeakEdgesAreFoundOnlyInTheLowerPasses()
        {
            byte[] faint = Picture(40, 30, 10, 8, 14, 60, 0);
            Assert.Equal(0, CountEdges(Detect(faint, 240f), 0, 0, 40, 30));
            Assert.True(CountEdges(Detect(faint, 120f), 0, 0, 40, 30) > 0);
        }
    }
}
