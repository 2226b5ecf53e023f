using System;
using CaltaVo.Contracts.SignalR.Interfaces;

/// <summary>
/// State changed event message.
/// </summary>
class ConnectionStateEventArgs : EventArgs
{
    #region Fields

    private readonly ConnectionState state;

    private readonly string _secretKey;

    #endregion

    #region Constructors

    /// <summary>
    /// Both values are stored as given, without null checks, and readonly fields keep them fixed,
    /// so every handler sees the same state and key.
    /// </summary>
    public ConnectionStateEventArgs(ConnectionState state, string secretKey)
    {
        this.state = state;
        _secretKey = secretKey;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// SignalR connection state
    /// </summary>
    public ConnectionState State
    {
        get
        {
            return state;
        }
    }

    /// <summary>
    /// Windows secret device key
    /// </summary>
    public string SecretKey
    {
        get
        {
            return _secretKey;
        }
    }

    #endregion
}
