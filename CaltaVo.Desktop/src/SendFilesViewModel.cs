/*
 * Uploads one file, or a zip of the given paths, to a remote session in parts while reporting
 * progress. SendFilesAsync chooses between sending directly and zipping, SendFile streams the
 * parts with running offsets through the hub, and TransferAsync asks the hub to cancel.
 * Cancellation is ignored and other errors are logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using HeyRed.Mime;
using Microsoft.Extensions.Logging;
using CaltaVo.Api;
using CaltaVo.Desktop.Properties;
using CaltaVo.FileTransfering.Windows.Services;

internal class SendFilesViewModel : FileTransferViewModelBase
{
	public SendFilesViewModel(IRemoteSessionHub hubClient, string webId, ILogger logger)
		: base(hubClient, webId, logger) => WindowTitle = Resources.SendFilesWindow_WindowTitle;

	public async Task SendFilesAsync(string webId, string[] filePaths, IReadingFilesService readingFilesService)
	{
		if (filePaths.Any() is false)
			return;

		try
		{
			// Only a single path that is an existing file is sent as is; several paths, or one
			// that is not a file such as a directory, are zipped first.
			if (filePaths.Length is 1 && File.Exists(filePaths[0]))
				await SendFile(webId, filePaths[0], readingFilesService, _cts.Token);
			else
			{
				var zipFile = await readingFilesService.ZipFiles(filePaths, _cts.Token);

				try
				{
					await SendFile(webId, zipFile, readingFilesService, _cts.Token);
				}
				finally
				{
					// The temporary archive is deleted even when sending fails or is cancelled.
					File.Delete(zipFile);
				}
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "");
		}
	}

	private async Task SendFile(string webId, string filePath, IReadingFilesService readingFilesService, CancellationToken cancellationToken)
	{
		var filename = Path.GetFileName(filePath);

		var fileInfo = new FileInfo(filePath);
		var length = fileInfo.Length;
		var mimeType = MimeTypesMap.GetMimeType(filename);

		var fileInfoRequest = new DownloadFileInfo(
			Guid.NewGuid(),
			filename,
			length,
			mimeType);

		FileName = filename;
		MaxProgressValue = fileInfoRequest.Size;

		long offset = 0;
		await foreach (var part in readingFilesService.ReadFileByParts(filePath, cancellationToken))
		{
			// Each part carries its starting byte offset; parts of 4096 and 1000 bytes go at
			// offsets 0 and 4096.
			var request = new DownloadFilePartRequest(part, offset, fileInfoRequest);

			await _hubClient.DownloadFilePart(webId, request, cancellationToken);

			// Progress is changed through the dispatcher, and BeginInvoke is not awaited.
			Application.Current.Dispatcher.BeginInvoke(new Action(() => ProgressValue += part.Length));

			offset += part.Length;
		}
	}

	protected override async Task TransferAsync()
	{
		var request = new CancelDownloadFilesRequest();

		// CancellationToken.None keeps the cancel request itself from being cancelled.
		await _hubClient.CancelDownloadFiles(WebId, request, CancellationToken.None);
	}
}
