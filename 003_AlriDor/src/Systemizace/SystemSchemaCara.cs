/*
 * Builds a connector between two points out of three axis-aligned segments and draws each segment
 * as an absolutely positioned panel whose only visible border is its top or left edge. The
 * constructor does all the geometry: from the exit direction smer1, the entry direction smer2 and
 * the gap odsaz it picks two bend points. _cara then turns each pair of consecutive points into a
 * rectangle with non-negative size. Render later turns those rectangles into panels through
 * _rectToPanel and adds Offset_X to every left coordinate, so Offset_X must be set before
 * rendering.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;

namespace AlriDor.Systemizace
{
    public class SystemSchemaCara : WebControl
    {
        /// <summary>
        /// Static, so every line shares one border width; it is written into the style as the width
        /// of the single visible border.
        /// </summary>
        private static Unit _sirkaCary = 1;
        private short _odsaz;
        /// <summary>
        /// Holds three rectangles from the constructor in path order (start to pos1, pos1 to mid,
        /// mid to end), and Render draws each one.
        /// </summary>
        public List<SchemaCara> Segmenty;
        /// <summary>
        /// Horizontal shift added to each segment's X in _rectToPanel. The stored rectangles keep
        /// their unshifted coordinates, so moving the whole line needs only this field.
        /// </summary>
        public float Offset_X;

        /// <summary>
        /// Receives the corner points start, pos1, mid and end in path order.
        /// </summary>
        private List<Point> _body;

        /// <summary>
        /// Left1, Top1, Left2, Top2, Smer1 and Smer2 each keep their value in ViewState under their
        /// own name. They return Unit.Empty or SmerCary.Empty while nothing is stored.
        /// </summary>
        public Unit Left1 {
            get {
                if (ViewState["Left1"] != null) {
                    return (Unit)ViewState["Left1"];
                }
                return Unit.Empty;
            }
            set {
                ViewState["Left1"] = value;
            }
        }

        public Unit Top1 {
            get {
                if (ViewState["Top1"] != null) {
                    return (Unit)ViewState["Top1"];
                }
                return Unit.Empty;
            }
            set {
                ViewState["Top1"] = value;
            }
        }

        public Unit Left2 {
            get {
                if (ViewState["Left2"] != null) {
                    return (Unit)ViewState["Left2"];
                }
                return Unit.Empty;
            }
            set {
                ViewState["Left2"] = value;
            }
        }

        public Unit Top2 {
            get {
                if (ViewState["Top2"] != null) {
                    return (Unit)ViewState["Top2"];
                }
                return Unit.Empty;
            }
            set {
                ViewState["Top2"] = value;
            }
        }

        public SmerCary Smer1 {
            get {
                if (ViewState["Smer1"] != null) {
                    return (SmerCary)ViewState["Smer1"];
                }
                return SmerCary.Empty;
            }
            set {
                ViewState["Smer1"] = value;
            }
        }

        public SmerCary Smer2 {
            get {
                if (ViewState["Smer2"] != null) {
                    return (SmerCary)ViewState["Smer2"];
                }
                return SmerCary.Empty;
            }
            set {
                ViewState["Smer2"] = value;
            }
        }

        public SystemSchemaCara(Point start, Point end, SmerCary smer1, SmerCary smer2, short odsaz)
        {
            if (Segmenty != null) { Segmenty.Clear(); }
            Segmenty = new List<SchemaCara>();
            if (this._body != null) { this._body.Clear(); }
            _body = new List<Point>();
            this._odsaz = odsaz;

            this._body.Add(start);
            // pos1 is the first bend, reached by leaving start along smer1, so its other
            // coordinate stays that of start. If smer1 is none of the four directions, pos1 stays
            // (0,0).
            Point pos1 = new Point();
            if (smer1 == SmerCary.Vlevo) {
                pos1.Y = start.Y;
                if (start.X <= end.X) {
                    pos1.X = start.X - this._odsaz;
                } else {
                    pos1.X = start.X;
                    if (smer2 != SmerCary.Nahoru && smer2 != SmerCary.Dolu) {
                        pos1.X = pos1.X - this._odsaz;
                    }
                }
            } else if (smer1 == SmerCary.Vpravo) {
                pos1.Y = start.Y;
                if (start.X >= end.X) {
                    pos1.X = start.X + this._odsaz;
                } else {
                    // Example: start (100,50), end (300,80), smer1 Vpravo, smer2 Vlevo, odsaz 10.
                    // End lies to the right, so pos1.X = 300, and because smer2 is horizontal it
                    // moves on to 310, giving pos1 (310,50).
                    pos1.X = end.X;
                    if (smer2 != SmerCary.Nahoru && smer2 != SmerCary.Dolu) {
                        pos1.X = pos1.X + this._odsaz;
                    }
                }
            } else if (smer1 == SmerCary.Nahoru) {
                pos1.X = start.X;
                if (start.Y <= end.Y) {
                    pos1.Y = start.Y - this._odsaz;
                } else {
                    pos1.Y = end.Y;
                    if (smer2 != SmerCary.Vlevo && smer2 != SmerCary.Vpravo) {
                        pos1.Y = pos1.Y - this._odsaz;
                    }
                }
            } else if (smer1 == SmerCary.Dolu) {
                pos1.X = start.X;
                if (start.Y >= end.Y) {
                    pos1.Y = start.Y + this._odsaz;
                } else {
                    pos1.Y = end.Y;
                    if (smer2 != SmerCary.Vlevo && smer2 != SmerCary.Vpravo) {
                        pos1.Y = pos1.Y - this._odsaz;
                    }
                }
            }
            this._body.Add(pos1);
            this.Segmenty.Add(this._cara(start, pos1));

            // mid is the second bend. For a horizontal smer2 it sits on pos1's column at end's
            // row, and for a vertical smer2 on end's column at pos1's row, so the last leg enters
            // end along smer2's axis. If smer2 is none of the four, mid stays (0,0). Continuing
            // the example, mid is (310,80), and the legs are 210 wide, 30 high and 10 wide.
            Point mid = new Point();
            if (smer2 == SmerCary.Vlevo || smer2 == SmerCary.Vpravo) {
                mid.X = pos1.X;
                mid.Y = end.Y;
            } else if (smer2 == SmerCary.Nahoru || smer2 == SmerCary.Dolu) {
                mid.X = end.X;
                mid.Y = pos1.Y;
            }
            this._body.Add(mid);
            this.Segmenty.Add(this._cara(pos1, mid));
            this._body.Add(end);
            this.Segmenty.Add(this._cara(mid, end));
        }

        /// <summary>
        /// Each rectangle becomes a fresh panel rendered straight to the writer, so the segments
        /// never join the control tree; z-index 10 is added to each one.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (SchemaCara _segment in Segmenty) {
                Panel panel = this._rectToPanel(_segment);
                panel.Style.Add(HtmlTextWriterStyle.ZIndex, "10");
                panel.RenderControl(writer);
            }
        }

        /// <summary>
        /// A segment is drawn as a single border line. The bottom and right borders are always
        /// zero, and either the top or the left border gets _sirkaCary, depending on which side has
        /// length.
        /// </summary>
        private Panel _rectToPanel(SchemaCara rect)
        {
            Panel panel = new Panel();
            panel.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            panel.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
            panel.Style.Add(HtmlTextWriterStyle.BorderColor, "red");
            panel.Style.Add("border-bottom-width", "0px");
            panel.Style.Add("border-right-width", "0px");
            // A zero width marks a vertical segment, so only the left border shows; a zero height
            // marks a horizontal one, so only the top border shows. A segment with both zero shows
            // no border at all.
            if (rect.Width == 0) {
                panel.Style.Add("border-top-width", "0px");
            } else {
                panel.Style.Add("border-top-width", _sirkaCary.ToString());
            }
            if (rect.Height == 0) {
                panel.Style.Add("border-left-width", "0px");
            } else {
                panel.Style.Add("border-left-width", _sirkaCary.ToString());
            }
            panel.Style.Add(HtmlTextWriterStyle.Top, new Unit(rect.Y).ToString());
            panel.Style.Add(HtmlTextWriterStyle.Left, new Unit(rect.X + this.Offset_X).ToString());
            panel.Style.Add(HtmlTextWriterStyle.Width, new Unit(rect.Width).ToString());
            panel.Style.Add(HtmlTextWriterStyle.Height, new Unit(rect.Height).ToString());
            return panel;

        }

        /// <summary>
        /// Normalises two points into a rectangle anchored at the smaller X and Y, so the order of
        /// p1 and p2 does not matter; e.g. (310,80) and (300,80) give X 300, Y 80, Width 10, Height
        /// 0.
        /// </summary>
        private SchemaCara _cara(Point p1, Point p2)
        {
            SchemaCara result = new SchemaCara();

            float miny = Math.Min(p1.Y, p2.Y);
            float minx = Math.Min(p1.X, p2.X);
            float maxy = Math.Max(p1.Y, p2.Y);
            float maxx = Math.Max(p1.X, p2.X);

            result.X = minx;
            result.Y = miny;
            result.Width = maxx - minx;
            result.Height = maxy - miny;
            return result;
        }
    }
}
