using CaltaVo.ScreenCapture.Windows;
using CaltaVo.ScreenCapture.Windows.Services;
using Xunit;

namespace CaltaVo.Tests;

public class StreamResizerTests
{
    private static readonly Size Screen = new(1920, 1080);

    [Fact]
    public void SmallestPlayerWinsAndKeepsTheScreenAspectOfAWiderScreen()
    {
        var size = StreamResizer.GetStreamSize(Screen, new[] { new Size(1600, 1200), new Size(1280, 1024) });
        Assert.Equal(new Size(1280, 720), size);
    }

    [Fact]
    public void TallerScreenKeepsItsAspectWithinThePlayer()
    {
        var size = StreamResizer.GetStreamSize(new Size(1080, 1920), new[] { new Size(800, 600) });
        Assert.Equal(new Size(338, 600), size);
    }

    [Fact]
    public void NoPlayersOrLargerPlayersGiveTheScreenSize()
    {
        Assert.Equal(Screen, StreamResizer.GetStreamSize(Screen, new Size[0]));
        Assert.Equal(Screen, StreamResizer.GetStreamSize(Screen, new[] { new Size(2560, 1440) }));
    }
}
