/*
 * A bordered card panel that lays out eight child controls as a button on the left and a column on
 * the right. Remplir must run before Ajuster, because Ajuster reads the fields that Remplir sets.
 * Ajuster takes the available width and uses it to position the children and to set the card's own
 * size.
 */
namespace BoostFacile;

/// <summary>Panneau “carte” qui peut se redimensionner pour le responsive.</summary>
class CarteAccueil : Panel, IAjustable
{
    /// <summary>
    /// These stay null until Remplir runs, so calling Ajuster first throws a
    /// NullReferenceException.
    /// </summary>
    Control bouton, score, scoreSous, jauge, cpu, jCpu, ram, jRam;

    public CarteAccueil()
    {
        BackColor = Theme.Carte;
        Margin = new Padding(0, Theme.S(6), 0, Theme.S(8));
        DoubleBuffered = true;
        Paint += (_, e) =>
        {
            using var p = new Pen(Theme.Bordure);
            // Width - 1 and Height - 1 keep the right and bottom border lines inside the panel.
            e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        };
    }

    /// <summary>Ordre : bouton, score, sous-score, jauge, cpu, jauge cpu, ram, jauge ram.</summary>
    public void Remplir(params Control[] c)
    {
        // At least eight controls are required, or this throws IndexOutOfRangeException; any extra
        // controls are added but never positioned.
        bouton = c[0]; score = c[1]; scoreSous = c[2]; jauge = c[3];
        cpu = c[4]; jCpu = c[5]; ram = c[6]; jRam = c[7];
        Controls.AddRange(c);
    }

    public void Ajuster(int largeur)
    {
        int marge = Theme.S(22);
        bouton.Location = new Point(marge, marge);
        int gauche = bouton.Right + Theme.S(28);
        // The column gets the width left after the button and the right margin, but never less
        // than Theme.S(200).
        int l = Math.Max(Theme.S(200), largeur - gauche - marge);
        score.Location = new Point(gauche, marge + Theme.S(4));
        scoreSous.SetBounds(gauche, score.Bottom + Theme.S(4), l,
            TextRenderer.MeasureText(scoreSous.Text, scoreSous.Font, new Size(l, 0), TextFormatFlags.WordBreak).Height);
        jauge.SetBounds(gauche, scoreSous.Bottom + Theme.S(10), l, Theme.S(10));
        cpu.Location = new Point(gauche, jauge.Bottom + Theme.S(20));
        jCpu.SetBounds(gauche, cpu.Bottom + Theme.S(5), l, Theme.S(8));
        ram.Location = new Point(gauche, jCpu.Bottom + Theme.S(12));
        jRam.SetBounds(gauche, ram.Bottom + Theme.S(5), l, Theme.S(8));
        // The card's height is set by whichever is lower, the button or the last gauge, plus the
        // margin.
        Size = new Size(largeur, Math.Max(bouton.Bottom, jRam.Bottom) + marge);
    }
}
