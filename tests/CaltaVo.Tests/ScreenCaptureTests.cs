using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.ScreenCapture.Windows;
using CaltaVo.ScreenCapture.Windows.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CaltaVo.Tests;

public class ScreenCaptureTests : IDisposable
{
    private readonly ErrorLog _errors = new();

    private readonly ServiceProvider _provider;

    public ScreenCaptureTests() =>
        _provider = new ServiceCollection().AddLogging(b => b.AddProvider(_errors)).AddScreenCapture().BuildServiceProvider();

    /// <summary>Keeps the exceptions that the capture logs.</summary>
    private sealed class ErrorLog : ILoggerProvider, ILogger
    {
        public readonly ConcurrentQueue<Exception> Exceptions = new();

        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable BeginScope<TState>(TState state) => this;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (exception != null) Exceptions.Enqueue(exception);
        }

        public void Dispose() { }
    }

    private readonly ConcurrentQueue<(int Width, int Height, bool IsKeyFrame)> _frames = new();

    private IScreenCaptureService Capture => _provider.GetRequiredService<IScreenCaptureService>();

    private Task OnFrame(ScreenFrame frame)
    {
        // The stand-in's frames start with "RCF1", then the stream width and height.
        var data = frame.Data.ToArray();
        _frames.Enqueue((BitConverter.ToInt32(data, 4), BitConverter.ToInt32(data, 8), frame.Info.IsKeyFrame));
        return Task.CompletedTask;
    }

    internal static void WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(20);
        Assert.True(condition());
    }

    [Fact]
    public void StreamsFramesOfTheSetSizeUntilStopped()
    {
        Assert.Equal(0, Capture.Init(30, "auto", true, OnFrame));
        var screen = Assert.Single(Capture.GetAllScreens());
        Assert.True(screen.IsActive && screen.IsPrimary);

        Capture.StartStreaming();
        WaitFor(() => _frames.Count >= 40);
        Assert.Contains(_frames, f => f.IsKeyFrame);
        Assert.Contains(_frames, f => !f.IsKeyFrame);
        Assert.All(_frames, f => Assert.Equal((screen.Size.Width, screen.Size.Height), (f.Width, f.Height)));

        Capture.SetStreamSize(new Size(320, 200));
        WaitFor(() => _frames.Last().Width == 320);
        Assert.Equal(200, _frames.Last().Height);

        Capture.StopStreaming();
        Thread.Sleep(100);
        var count = _frames.Count;
        Thread.Sleep(200);
        Assert.Equal(count, _frames.Count);
    }

    [Fact]
    public void AFrameStaysItsOwnWhileItsHandlerWaitsAndAFailedHandlerIsLogged()
    {
        var handled = 0;
        var overwritten = 0;
        Capture.Init(30, "auto", false, async frame =>
        {
            // Each handler outlasts a frame interval; every other one then fails, as a failed send.
            var number = BitConverter.ToInt32(frame.Data.ToArray(), 12);
            await Task.Delay(100);
            if (BitConverter.ToInt32(frame.Data.ToArray(), 12) != number) Interlocked.Increment(ref overwritten);
            if (Interlocked.Increment(ref handled) % 2 == 0) throw new InvalidOperationException("the send failed");
        });

        Capture.StartStreaming();
        WaitFor(() => Volatile.Read(ref handled) >= 20);
        Capture.StopStreaming();

        Assert.Equal(0, Volatile.Read(ref overwritten));
        WaitFor(() => _errors.Exceptions.Count(e => e.Message == "the send failed") >= 10);
    }

    [Fact]
    public void MissingScreenIsRefusedAndTheCachedScreenStays()
    {
        Assert.Equal(0, Capture.Init(30, "auto", false, null));
        var size = Capture.GetRCoreSize();
        Assert.True(size.Width > 0 && size.Height > 0);

        Assert.False(Capture.SetActiveScreen(5));

        Assert.Equal(size, Capture.GetRCoreSize());
        Assert.True(Capture.GetAllScreens()[0].IsActive);
    }

    [Fact]
    public void InitWithoutAnyScreenGivesMinusOne()
    {
        var display = Environment.GetEnvironmentVariable("DISPLAY");
        Environment.SetEnvironmentVariable("DISPLAY", ":4711");
        try
        {
            Assert.Equal(-1, Capture.Init(30, "auto", false, null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }
    }

    public void Dispose() => _provider.Dispose();
}
