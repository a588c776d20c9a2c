using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Mosaic
{
    /// <summary>
    /// Canny edge detector. The picture is turned to 0..255 grey, smoothed with a Gaussian mask,
    /// differentiated with Sobel kernels, thinned by non-maximum suppression and traced with
    /// hysteresis. The thresholds apply to the plain Sobel gradient magnitude of the smoothed grey
    /// picture. edgeMap[x, y] is 255 on an edge pixel and 0 elsewhere.
    /// </summary>
    class CannyEdgeDetector
    {
        public int ImageWidth;
        public int ImageHeight;
        public int[,] edgeMap;

        public CannyEdgeDetector(RenderTargetBitmap bitmap, float highThreshold, float lowThreshold, int maskSize, float sigma)
        {
            byte[] pixels = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
            bitmap.CopyPixels(pixels, bitmap.PixelWidth * 4, 0);
            this.Detect(pixels, bitmap.PixelWidth, bitmap.PixelHeight, highThreshold, lowThreshold, maskSize, sigma);
        }

        /// <summary>
        /// Runs the detector on BGRA pixels, four bytes per pixel, rows stored one after another.
        /// </summary>
        internal void Detect(byte[] pixels, int width, int height, float highThreshold, float lowThreshold, int maskSize, float sigma)
        {
            this.ImageWidth = width;
            this.ImageHeight = height;
            this.edgeMap = new int[width, height];
            float[] grey = new float[width * height];
            for (int i = 0; i < grey.Length; i++)
            {
                grey[i] = 0.114f * pixels[i * 4] + 0.587f * pixels[i * 4 + 1] + 0.299f * pixels[i * 4 + 2];
            }
            // The Gaussian is separable: one pass along rows, one along columns.
            int radius = maskSize / 2;
            float[] mask = new float[radius * 2 + 1];
            float sum = 0f;
            for (int i = -radius; i <= radius; i++)
            {
                mask[i + radius] = (float)Math.Exp(-(i * i) / (2.0 * sigma * sigma));
                sum += mask[i + radius];
            }
            for (int i = 0; i < mask.Length; i++)
            {
                mask[i] /= sum;
            }
            float[] rows = new float[width * height];
            float[] smooth = new float[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float value = 0f;
                    for (int i = -radius; i <= radius; i++)
                    {
                        value += mask[i + radius] * grey[y * width + Clamp(x + i, width)];
                    }
                    rows[y * width + x] = value;
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float value = 0f;
                    for (int i = -radius; i <= radius; i++)
                    {
                        value += mask[i + radius] * rows[Clamp(y + i, height) * width + x];
                    }
                    smooth[y * width + x] = value;
                }
            }
            // Sobel gradients. Pixels beyond the border repeat the border pixel.
            float[] gx = new float[width * height];
            float[] gy = new float[width * height];
            float[] magnitude = new float[width * height];
            for (int y = 0; y < height; y++)
            {
                int up = Clamp(y - 1, height) * width;
                int down = Clamp(y + 1, height) * width;
                for (int x = 0; x < width; x++)
                {
                    int left = Clamp(x - 1, width);
                    int right = Clamp(x + 1, width);
                    int i = y * width + x;
                    gx[i] = smooth[up + right] + 2f * smooth[y * width + right] + smooth[down + right]
                        - smooth[up + left] - 2f * smooth[y * width + left] - smooth[down + left];
                    gy[i] = smooth[down + left] + 2f * smooth[down + x] + smooth[down + right]
                        - smooth[up + left] - 2f * smooth[up + x] - smooth[up + right];
                    magnitude[i] = (float)Math.Sqrt(gx[i] * gx[i] + gy[i] * gy[i]);
                }
            }
            // Non-maximum suppression: a pixel stays only if it is a peak along its gradient
            // direction, rounded to 0, 45, 90 or 135 degrees. Ties go to the first pixel, so edges
            // stay one pixel thick. The outermost ring of pixels is left out.
            float[] thin = new float[width * height];
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int i = y * width + x;
                    float ax = Math.Abs(gx[i]);
                    float ay = Math.Abs(gy[i]);
                    int step;
                    if (ay <= ax * 0.41421356f)
                    {
                        step = 1;
                    }
                    else if (ax <= ay * 0.41421356f)
                    {
                        step = width;
                    }
                    else if (gx[i] * gy[i] > 0f)
                    {
                        step = width + 1;
                    }
                    else
                    {
                        step = width - 1;
                    }
                    if (magnitude[i] > magnitude[i - step] && magnitude[i] >= magnitude[i + step])
                    {
                        thin[i] = magnitude[i];
                    }
                }
            }
            // Hysteresis: every peak at or above the high threshold is an edge, and so is every
            // peak at or above the low threshold that touches an edge pixel.
            Stack<int> stack = new Stack<int>();
            for (int i = 0; i < thin.Length; i++)
            {
                if (thin[i] >= highThreshold && this.edgeMap[i % width, i / width] == 0)
                {
                    this.edgeMap[i % width, i / width] = 255;
                    stack.Push(i);
                    while (stack.Count > 0)
                    {
                        int j = stack.Pop();
                        int x = j % width;
                        int y = j / width;
                        for (int ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, height - 1); ny++)
                        {
                            for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, width - 1); nx++)
                            {
                                if (this.edgeMap[nx, ny] == 0 && thin[ny * width + nx] >= lowThreshold)
                                {
                                    this.edgeMap[nx, ny] = 255;
                                    stack.Push(ny * width + nx);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static int Clamp(int value, int count)
        {
            return Math.Max(0, Math.Min(value, count - 1));
        }
    }
}
