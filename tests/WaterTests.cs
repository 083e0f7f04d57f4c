/*
 * Checks the ripple form Rain.Main from outside, calling its non-public instance methods and
 * reading its non-public static fields by reflection. Each test shows the form, drives drops and
 * frames directly through DrawRainDrop and PaintWater, reads the result back from the rippled
 * picture or the wave-height buffer, then closes the form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class WaterTests
{
    readonly Rain.Main form = new Rain.Main();

    object Call(string name, params object[] args) =>
        typeof(Rain.Main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

    static T Field<T>(string name) =>
        (T)typeof(Rain.Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // The rippled copy that frames write and the form draws.
    Bitmap Picture => (Bitmap)typeof(Rain.Main).GetField("pOriginalImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    // Counts the pixels of the rippled copy that a frame wrote.
    int RippledPixels()
    {
        var image = Picture;
        int count = 0;
        for (int x = 0; x < image.Width; x++)
            for (int y = 0; y < image.Height; y++)
                if (image.GetPixel(x, y).A != 0) count++;
        return count;
    }

    [Fact]
    public void ADropRipplesThePictureAndTheRipplesFade()
    {
        form.Show();
        Assert.Equal(new Size(449, 197), form.Size);
        Assert.Equal(0, form.Top);

        Call("DrawRainDrop", 200, 100, 8, 300);
        Call("PaintWater");
        int rippled = RippledPixels();
        // One drop and one frame must change at least one pixel, and no more than fit in a 19 by
        // 19 square.
        Assert.InRange(rippled, 1, 19 * 19);

        for (int i = 0; i < 400; i++) Call("PaintWater");
        Assert.True(RippledPixels() < rippled / 4);
        form.Close();
    }

    [Fact]
    public void FramesWaitWhilePaintingHoldsThePictureAndThenGoOn()
    {
        form.Show();
        var image = Picture;
        // Keeps the picture's bits locked for 300 ms, as painting would; after the unlock, a
        // second of pumped messages must let frames run and change the count.
        var bits = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, image.PixelFormat);
        Thread.Sleep(300);
        image.UnlockBits(bits);

        Call("DrawRainDrop", 200, 100, 8, 300);
        int rippled = RippledPixels();
        for (var until = DateTime.Now.AddSeconds(1); DateTime.Now < until; Thread.Sleep(5))
            Application.DoEvents();
        Assert.NotEqual(rippled, RippledPixels());
        form.Close();
    }

    [Fact]
    public void ADropAtTheBorderStrikesOnlyInsideIt()
    {
        form.Show();
        Call("DrawRainDrop", 448, 196, 8, 300);
        var heights = Field<int[,,]>("pWaveHeight");
        int current = Field<int>("CurrentHeightBuffer");
        // Cells in column 448 and row 196 stay zero, while the cell one step inside both is set to
        // 277.
        Assert.Equal(0, heights[448, 195, current]);
        Assert.Equal(0, heights[447, 196, current]);
        Assert.Equal(277, heights[447, 195, current]);
        form.Close();
    }

    [Fact]
    public void AClickClosesTheForm()
    {
        form.Show();
        // OnClick is protected on Control, so it is raised by reflection.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
        Assert.True(form.IsDisposed);
    }
}
