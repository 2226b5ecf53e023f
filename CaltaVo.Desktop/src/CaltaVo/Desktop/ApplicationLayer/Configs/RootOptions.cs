/*
 * Serializable settings holding frontend and backend server addresses, plus encoder and frame-rate
 * choices.
 */
using System;

namespace CaltaVo.Desktop.ApplicationLayer.Configs;

[Serializable]
internal class RootOptions
{
    public string? FrontendUrl { get; set; }

    public string? BackendServer { get; set; }

    public string[]? RootBackendServers { get; set; }

    /// <summary>
    /// Encoder and Fps keep "auto" and -1 until a value is assigned.
    /// </summary>
    private string _encoder = "auto";
    private int _fps = -1;

    public string Encoder
    {
        get => _encoder;
        set => _encoder = value;
    }

    public int Fps
    {
        get => _fps;
        set => _fps = value;
    }
}
