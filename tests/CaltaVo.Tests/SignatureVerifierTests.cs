using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CaltaVo.Tests;

public class SignatureVerifierTests
{
    private static void Run(string folder, string program, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments)
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, program + ": " + error);
    }

    [Fact]
    public void FilesWithoutSignatureOrFromAnotherPublisherAreNotTrusted()
    {
        var folder = Path.Combine(Path.GetTempPath(), "caltavo-signature-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            var plain = Path.Combine(folder, "plain.exe");
            File.Copy(typeof(SignatureVerifier).Assembly.Location, plain);
            Assert.False(SignatureVerifier.IsSignedByTrustedPublisher(plain));

            Run(folder, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj \"/CN=Other Publisher/O=Other Publisher\"");
            Run(folder, "osslsigncode", "sign -certs cert.pem -key key.pem -in plain.exe -out signed.exe");
            Assert.False(SignatureVerifier.IsSignedByTrustedPublisher(Path.Combine(folder, "signed.exe")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
