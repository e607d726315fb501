/*
 * Two WinForms panels paint their own backgrounds with GDI+ instead of a flat fill. One draws a
 * vertical dark-blue gradient. The other is a banner with a slanted gradient, a translucent glow
 * circle and six faint diagonal lines toward the right edge. Both turn on double buffering to
 * reduce flicker on repaint.
 */
using System.Drawing.Drawing2D;

namespace DallaLia
{
    internal sealed class SetupGradientPanel : Panel
    {
        public SetupGradientPanel()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using var brush = new LinearGradientBrush(ClientRectangle,
                Color.FromArgb(10, 25, 40), Color.FromArgb(4, 9, 16), 90f);
            e.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }

    internal sealed class SetupHeroPanel : Panel
    {
        public SetupHeroPanel()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(10, 24, 38);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var g = e.Graphics;
            using (var bg = new LinearGradientBrush(ClientRectangle,
                       Color.FromArgb(10, 31, 49), Color.FromArgb(7, 16, 27), 10f))
            {
                g.FillRectangle(bg, ClientRectangle);
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using var glow = new SolidBrush(Color.FromArgb(32, 38, 181, 232));
                // The 330 px circle starts 240 px left of the right edge and 80 px above the top,
                // so it overhangs both edges and shows as a partial glow in the top-right corner.
                g.FillEllipse(glow, Width - 240, -80, 330, 330);

                using var pen = new Pen(Color.FromArgb(38, 64, 207, 255));
                for (var i = 0; i < 6; i++)
                {
                    // Line i runs from Width-310+40i at the top to Width-180+40i at the bottom, so
                    // each slants right; i=5 ends 20 px past the right edge.
                    g.DrawLine(pen, Width - 310 + i * 40, 0, Width - 180 + i * 40, Height);
                }
            }
        }
    }
}
