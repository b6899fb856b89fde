namespace LastChaos.DistributionUi;
/// <summary>
/// A flat progress bar in the installer's graphite palette: a dark track, filled with the accent
/// colour in proportion to Value within Minimum..Maximum.
/// </summary>
sealed class GraphiteProgressBar : ProgressBar
{
    public GraphiteProgressBar() => SetStyle(ControlStyles.UserPaint, true);
    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(Color.FromArgb(27, 31, 36));
        using var accent = new SolidBrush(Color.FromArgb(121, 201, 210));
        e.Graphics.FillRectangle(accent, 0, 0, (int)((long)Width * (Value - Minimum) / Math.Max(1, Maximum - Minimum)), Height);
    }
}
