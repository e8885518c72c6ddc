/*
 * Packs a list of rectangles into a fixed area in shelves. Items are taken tallest first, and each
 * goes into the first row whose free space TryFit accepts; if none does, a new full-width row as
 * tall as the item opens below the last one. Placement rewrites each item's position at its
 * original index, so the items list keeps its order. Pack returns null when rows run past the
 * area's height and throws RectanglePackerException when an item misses even a fresh row;
 * FitLowestPowerOf2 searches power-of-two sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Galsavel.Framework.Collections
{
  public class RectanglePacker
  {
    public static RectanglePacker FitLowestPowerOf2(List<Rectangle> items)
    {
      // Exponents grow alternately, width first, until the power-of-two area covers the summed
      // item area; for a total of 100 the sizes go 4x2, 4x4, 8x4, 8x8, then stop at 16x8 = 128.
      int powExpW = 1;
      int powExpH = 1;
      double area = 0;
      
      foreach (var x in items)
      {
        area += x.Width * x.Height;
      }

      bool flip = true;
      while (System.Math.Pow(2, powExpW) * System.Math.Pow(2, powExpH) < area)
      {
        if (flip)
        {
          powExpW++;
        }
        else
        {
          powExpH++;
        }

        flip = !flip;
      }

      RectanglePacker pack = null;
      // Covering the area is only a lower bound, so packing is retried until Pack succeeds,
      // growing the next side in the same alternation; a RectanglePackerException counts as a
      // failure here.
      while (pack == null)
      {
        var testPack = new RectanglePacker((int)System.Math.Pow(2, powExpW), (int)System.Math.Pow(2, powExpH), items);
        try
        {
          if (testPack.Pack() != null)
          {
            pack = testPack;
          }
        }
        catch (RectanglePackerException)
        {
          // an item wider than this size: the next one is tried
        }
        if (flip)
        {
          powExpW++;
        }
        else
        {
          powExpH++;
        }
        flip = !flip;
      }

      return pack;
    }

    public RectanglePacker(int width, int height)
    {
      Initialize();
      source = new Rectangle(0, 0, width, height);
    }

    public RectanglePacker(int width, int height, List<Rectangle> items)
    {
      this.items = new List<Rectangle>(items);
      source = new Rectangle(0, 0, width, height);
    }

    public RectanglePacker(Rectangle rectangle, List<Rectangle> items)
    {
      this.items = new List<Rectangle>(items);
      source = rectangle;
    }


    public RectanglePacker(Microsoft.Xna.Framework.Rectangle rectangle)
    {
      this.Initialize();
      source = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    }

    private void Initialize()
    {
      this.items = new List<Rectangle>();
    }

    public void Add(Microsoft.Xna.Framework.Rectangle rectangle)
    {
      this.Add(new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
    }

    public void Add(Rectangle rect)
    {
      this.items.Add(rect);
    }

    public List<Rectangle> Pack()
    {
      List<Rectangle> rows = new List<Rectangle>();
      // Keys are the items' original indices, so FitInRow can write each placed rectangle back to
      // its own slot after sorting.
      Dictionary<int, Rectangle> dics = new Dictionary<int, Rectangle>();
      int index;
      for (index = 0; index < this.items.Count; index++)
      {
        dics[index] = this.items[index];
      }

      var dicsSorted = from kvp in dics
                       orderby kvp.Value.Height descending
                       select kvp;

      foreach (var kvp in dicsSorted)
      {
        if (rows.Count == 0)
        {
          rows.Add(new Rectangle(0, 0, this.source.Width, kvp.Value.Height));
          if (!source.Contains(rows[0]))
          {
            return null;
          }
        }

        bool done = false;

        for (index = 0; index < rows.Count; index++)
        {
          if (FitInRow(kvp, rows, index))
          {
            done = true;
            break;
          }
        }

        if (done == false)
        {
          // A new row starts at the bottom of the last one and is as tall as the current item,
          // which by the sort is no taller than any earlier row.
          Rectangle newRow = new Rectangle(0, rows[rows.Count - 1].Bottom, this.source.Width, kvp.Value.Height);
          if (source.Contains(newRow))
          {
            rows.Add(newRow);
            if (!FitInRow(kvp, rows, rows.Count - 1))
            {
              throw new RectanglePackerException(kvp.Value, source);
            }
          }
          else
          {
            return null;
          }
        }
      }

      return this.items;
    }

    /// <summary>
    /// Rows hold each shelf's remaining free space: on a fit the free part starts at the placed
    /// item's right edge and runs to the area's width. Rectangle is a struct, so the changed copy
    /// must be stored back into rows.
    /// </summary>
    private bool FitInRow(KeyValuePair<int, Rectangle> kvp, List<Rectangle> rows, int index)
    {
      // try to fit into free row space
      Rectangle r = rows[index];
      Rectangle result;
      if (kvp.Value.TryFit(r, out result))
      {
        // item fits in row free space
        items[kvp.Key] = result;
        r.X = result.Right;
        r.Width = this.source.Width - r.X;
        rows[index] = r;

        return true;
      }
      else
      {
        // item does not fit in row free space
        return false;
      }
    }

    /// <summary>
    /// Fills every item gray with a black outline on a white bitmap of the area's size; the caller
    /// owns the returned bitmap.
    /// </summary>
    public Bitmap Represent()
    {
      Bitmap bmp = new Bitmap(this.source.Width, this.source.Height);

      using (System.Drawing.Graphics g = Graphics.FromImage(bmp))
      using (Pen p = new Pen(Color.Black, 1))
      {
        g.Clear(Color.White);

        g.FillRectangles(Brushes.Gray, this.items.ToArray());
        g.DrawRectangles(p, this.items.ToArray());
      }

      return bmp;
    }

    public void RepresentDialog(string title)
    {
      using (var bmp = this.Represent())
      using (var form = new System.Windows.Forms.Form
      {
        ClientSize = bmp.Size,
        BackgroundImage = bmp,
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog,
        MinimizeBox = false,
        MaximizeBox = false,
        Text = title
      })
        form.ShowDialog();
    }

    public void RepresentDialog()
    {
      this.RepresentDialog("RectanglePacker");
    }

    public List<Rectangle> Items
    {
      get
      {
        return this.items;
      }
    }

    public Size Size
    {
      get
      {
        return new Size(this.source.Width, this.source.Height);
      }
    }

    #region Private

    private Rectangle source;
    private List<Rectangle> items;

    #endregion
  }
}
