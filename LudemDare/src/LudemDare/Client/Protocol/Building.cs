/*
 * Builds a house footprint as a chain of rectangular sections with door tiles on their walls. Each
 * section comes from Generate given the one before, so it touches its predecessor on one side and
 * shares a wall line with it; the chain stops early when no side has room. Sections are made
 * inside maxWidth by maxHeight and then moved by left and top. AddDoor then adds one door per
 * section on the shared wall, plus outer doors on the first section and sometimes the last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LudemDare.Client.Protocol
{
	public class Building
	{
        private List<Section> FSections;
        private List<Point> FDoors;

		#region Properties

        public List<Section> Sections
        {
            get { return FSections; }
        }

        public List<Point> Doors
        {
            get { return FDoors; }
        }


		#endregion

		public Building(System.Random rnd, int sections, int left, int top,  int maxWidth, int maxHeight, int minSize)
		{
            FSections = new List<Section>();
            Section? prevSection = null;
            for (int i = 0; i < sections; ++i)
            {
                prevSection = Generate(rnd, left, top, maxWidth, maxHeight, minSize, prevSection);
                if (!prevSection.HasValue)
                    break;

                FSections.Add(prevSection.Value);
            }

            // Section is a struct, so each entry is copied, moved and written back; changing only
            // the copy would leave the list as it was.
            for (int i = 0; i < FSections.Count; ++i)
            {
                var s = FSections[i];
                var rect = s.Rectangle;
                rect.X += left;
                rect.Y += top;
                s.Rectangle = rect;
                FSections[i] = s;
            }

            FDoors = new List<Point>();
            for (int i = 0; i < FSections.Count; ++i)
            {
                var section = FSections[i];
                Section? prev = null;
                int side = 0;

                if (i > 0)
                    prev = FSections[i - 1];
                
                // The first section's door may go on any wall except the one the second section is
                // attached to, named by that section's Side; with one section Remove(-1) removes
                // nothing.
                if (i == 0)
                {
                    var first = -1;
                    if (FSections.Count > 1)
                        first = FSections[i + 1].Side;
                    
                    var options = new List<int>(4) { 0, 1, 2, 3 };
                    options.Remove(first);
                    side = options[rnd.Next(options.Count)];
                }
                else
                {
                    // A section placed on side s of its predecessor touches it with the opposite
                    // wall, so its door goes there: placed left (0) gives right (2), and top (1)
                    // gives bottom (3).
                    if (section.Side == 0)
                        side = 2;
                    if (section.Side == 1)
                        side = 3;
                    if (section.Side == 2)
                        side = 0;
                    if (section.Side == 3)
                        side = 1;
                }

                FDoors.Add(AddDoor(rnd, side, section, prev));
            }

            // One time in three, a building of two or more sections gets a door on a wall of its
            // last section other than the one shared with its predecessor; with no previous
            // section the door spans only that section's wall.
            if (rnd.Next(3) == 2 && FSections.Count > 1)
            {
                var section = FSections[FSections.Count - 1];
                int side = -1;
                if (section.Side == 0)
                    side = 2;
                if (section.Side == 1)
                    side = 3;
                if (section.Side == 2)
                    side = 0;
                if (section.Side == 3)
                    side = 1;

                var options = new List<int>(4) { 0, 1, 2, 3 };
                options.Remove(side);
                side = options[rnd.Next(options.Count)];

                FDoors.Add(AddDoor(rnd, side, section, null));
            }
		}

        /// <summary>
        /// Returns a tile on the named wall of section; right and bottom use Right - 1 and Bottom -
        /// 1 because Rectangle's Right and Bottom are exclusive. On the left, top and right walls
        /// the free coordinate lies in the overlap with prevSection, two tiles in from each end;
        /// for example rows 10..21 and 5..19 give Next(12, 18), a row from 12 to 17.
        /// </summary>
        private Point AddDoor(System.Random rnd, int side, Section section, Section? prevSection)
        {
            int x = 0, y = 0;
            var prev = prevSection == null ? section : prevSection.Value;
            switch (side)
            {
                case 0: //left
                    x = section.Rectangle.X;
                    y = rnd.Next(Math.Max(prev.Rectangle.Y, section.Rectangle.Y) + 2, Math.Min(prev.Rectangle.Bottom, section.Rectangle.Bottom) - 2);
                    break;

                case 1: //top
                    y = section.Rectangle.Y;
                    x = rnd.Next(Math.Max(prev.Rectangle.X, section.Rectangle.X) + 2, Math.Min(prev.Rectangle.Right, section.Rectangle.Right) - 2); 
                    break;
                        
                case 2: //right
                    x = section.Rectangle.Right - 1;
                    y = rnd.Next(Math.Max(prev.Rectangle.Y, section.Rectangle.Y) + 2, Math.Min(prev.Rectangle.Bottom, section.Rectangle.Bottom) - 2);
                    break;

                case 3: //bottom
                default:
                    y = section.Rectangle.Bottom - 1;
                    x = rnd.Next(Math.Max(prev.Rectangle.X, section.Rectangle.X) + 2, Math.Min(prev.Rectangle.Right, section.Rectangle.Right - 2));
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Returns a section attached to prevSection, a free-standing first one, or null when no
        /// side has room. With maxWidth 32 and minSize 11 the first width is Max(Next(16), 11), so
        /// 11..15, and x is 0..(31 - width).
        /// </summary>
        private Section? Generate(System.Random rnd, int left, int top,  int maxWidth, int maxHeight, int minSize, Section? prevSection = null)
        {
            int width = 0, height = 0, x = 0, y = 0;
            int option = -1;
            Rectangle? prev = null;
            if(prevSection.HasValue)
                prev = prevSection.Value.Rectangle;

            if (prev == null)
            {
                width = Math.Max(rnd.Next(maxWidth / 2), minSize);
                height = Math.Max(rnd.Next(maxHeight / 2), minSize);
                x = rnd.Next(maxWidth - width);
                y = rnd.Next(maxHeight - height);
            }
            else
            {
                var options = new List<int>();
                var side = prevSection.Value.Side;

                // A side needs more than minSize free tiles toward the area's edge, and the side
                // opposite the predecessor's Side is refused because it leads back over the
                // section before it.
                if(prev.Value.X > minSize && side != 2)
                    options.Add(0); //left
                if(prev.Value.Y > minSize && side != 3)
                    options.Add(1); //top
                if(maxWidth - prev.Value.Right > minSize && side != 0)
                    options.Add(2); //right
                if(maxHeight - prev.Value.Bottom > minSize && side != 1)
                    options.Add(3); //bottom

                if (options.Count == 0)
                    return null;

                option = options[rnd.Next(options.Count)];
                switch(option)
                {
                    // Each case overlaps the predecessor by one line so both share a wall, and
                    // keeps the other dimension within the predecessor's span: prev.X 14 and width
                    // 12 give x 3, columns 3..14.
                    case 0:
                        width = Math.Max(rnd.Next(prev.Value.X / 2, prev.Value.X), minSize);
                        height = Math.Max(rnd.Next(prev.Value.Height / 2, prev.Value.Height), minSize);
                        x = prev.Value.X - width + 1;
                        y = prev.Value.Y + rnd.Next(prev.Value.Height - height);
                        break;
                    case 1:
                        width = Math.Max(rnd.Next(prev.Value.Width / 2, prev.Value.Width), minSize);
                        height = Math.Max(rnd.Next(prev.Value.Y / 2, prev.Value.Y), minSize);
                        y = prev.Value.Y - height + 1;
                        x = prev.Value.X + rnd.Next(prev.Value.Width - width);
                        break;
                    case 2:
                        width = Math.Max(rnd.Next((maxWidth - prev.Value.Right) / 2, maxWidth - prev.Value.Right), minSize);
                        height = Math.Max(rnd.Next(prev.Value.Height / 2, prev.Value.Height), minSize);
                        x = prev.Value.Right - 1;
                        y = prev.Value.Y + rnd.Next(prev.Value.Height - height);
                        break;
                    case 3:
                    default:
                        width = Math.Max(rnd.Next(prev.Value.Width / 2, prev.Value.Width), minSize);
                        height = Math.Max(rnd.Next((maxHeight - prev.Value.Bottom) / 2, maxHeight - prev.Value.Bottom), minSize);
                        y = prev.Value.Bottom - 1;
                        x = prev.Value.X + rnd.Next(prev.Value.Width - width);
                        break;
                }
            }
            return new Section(new Rectangle(x, y, width, height), option);
        }
	}

    /// <summary>
    /// Side is 0 left, 1 top, 2 right or 3 bottom: where the section was placed relative to the one
    /// before it, or -1 for the first.
    /// </summary>
    public struct Section
    {
        private int FSide;
        private Rectangle FRectangle;

        public Section(Rectangle rect, int side = -1)
        {
            FSide = side;
            FRectangle = rect;
        }

        public int Side
        {
            get { return FSide; }
            set { FSide = value; }
        }

        public Rectangle Rectangle
        {
            get { return FRectangle; }
            set { FRectangle = value; }
        }
    }
}
