using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prism.Mvvm;
using CaltaVo.Api;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.ScreenCapture.Windows;

namespace CaltaVo
{
  #pragma warning disable 1591

  internal partial class MainWindowViewModel : BindableBase
  {
    private async void UploadFiles()
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Multiselect = true;

      if (dialog.ShowDialog() == DialogResult.OK)
      {
        await SendFilesAsync(dialog.FileNames);
      }
    }

    private async Task SendFrameAsync(ScreenFrame frame)
    {
      var videoFrame = new VideoFrame(frame.Data, new FrameInfo(frame.Info.IsKeyFrame));
      await connection.SendVideoFrame(videoFrame, cancellationTokenSource.Token);
    }

    private async Task ConnectAsync(string id)
    {
      // Skip reconnecting when the id is unchanged and the connection is already up.
      if (id == Id && connection.State == ConnectionState.Connected)
        return;

      CanEditId = false;
      isConnecting = true;

      // An existing connection is closed before registering under the new id.
      if (connection.State == ConnectionState.Connected)
        await DisconnectAsync(cancellationTokenSource.Token);

      // An unchanged id is sent as empty, so only a newly chosen id is requested from the server.
      var requestedId = id != Id ? id : string.Empty;
      // An empty id asks the server to assign one; the returned id replaces the current one.
      Id = await RegisterAsync(string.IsNullOrEmpty(id), requestedId, cancellationTokenSource.Token);
      StartSession();
    }
  }
  #pragma warning restore 1591
}
