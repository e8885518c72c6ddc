/*
 * Gradient noise in three dimensions: setting Seed shuffles a permutation of 0..255 with integer
 * arithmetic only, so one seed gives the same values on every machine. GetValue picks one of
 * twelve gradient directions at each corner of the lattice cell around the point and blends their
 * dot products with a smooth fade curve; the result lies about between -1 and 1 and is 0 on the
 * lattice points themselves.
 */
using System;

namespace LudumDare.Random
{
    public class Perlin
    {
        private int FSeed;
        private int[] FPermutation = new int[512];

        public Perlin()
        {
            Seed = 0;
        }

        public int Seed
        {
            get { return FSeed; }
            set
            {
                FSeed = value;

                int[] p = new int[256];
                for (int i = 0; i < 256; i++)
                    p[i] = i;

                uint state = (uint)value;
                for (int i = 255; i > 0; i--)
                {
                    state = state * 1664525 + 1013904223;
                    int j = (int)((state >> 8) % (uint)(i + 1));
                    int temp = p[i];
                    p[i] = p[j];
                    p[j] = temp;
                }

                for (int i = 0; i < 512; i++)
                    FPermutation[i] = p[i & 255];
            }
        }

        public double GetValue(double x, double y, double z)
        {
            int[] p = FPermutation;

            double fx = Math.Floor(x), fy = Math.Floor(y), fz = Math.Floor(z);
            int cx = (int)fx & 255, cy = (int)fy & 255, cz = (int)fz & 255;
            x -= fx;
            y -= fy;
            z -= fz;

            double u = Fade(x), v = Fade(y), w = Fade(z);

            int a = p[cx] + cy, aa = p[a] + cz, ab = p[a + 1] + cz;
            int b = p[cx + 1] + cy, ba = p[b] + cz, bb = p[b + 1] + cz;

            return Lerp(w,
                Lerp(v, Lerp(u, Grad(p[aa], x, y, z), Grad(p[ba], x - 1, y, z)),
                        Lerp(u, Grad(p[ab], x, y - 1, z), Grad(p[bb], x - 1, y - 1, z))),
                Lerp(v, Lerp(u, Grad(p[aa + 1], x, y, z - 1), Grad(p[ba + 1], x - 1, y, z - 1)),
                        Lerp(u, Grad(p[ab + 1], x, y - 1, z - 1), Grad(p[bb + 1], x - 1, y - 1, z - 1))));
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double t, double a, double b)
        {
            return a + t * (b - a);
        }

        private static double Grad(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
