using Prism.Mvvm;
using QRCoder;

namespace CaltaVo;

/// <summary>
/// A QR code of a text as PNG bytes, which an Image in the window shows.
/// </summary>
internal class QrCodeImage : BindableBase
{
    private byte[]? _png;

    public byte[]? Png
    {
        get => _png;
        private set => SetProperty(ref _png, value);
    }

    public void Update(string text)
    {
        Png = PngByteQRCodeHelper.GetQRCode(text, QRCodeGenerator.ECCLevel.Q, 8);
    }
}
