using System.Text.RegularExpressions;
using CaltaVo.DeviceIdentification.Windows;
using CaltaVo.DeviceIdentification.Windows.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CaltaVo.Tests;

public class HardwareHashTests
{
    [Fact]
    public void HashIsLowercaseHexAndStable()
    {
        using var provider = new ServiceCollection().AddLogging().AddDeviceIdentification().BuildServiceProvider();
        var calculator = provider.GetRequiredService<IHashCalculator>();

        var hash = calculator.GetHardwareHash();

        Assert.Matches(new Regex("^[0-9a-f]{32}$"), hash);
        Assert.Equal(hash, calculator.GetHardwareHash());
    }
}
