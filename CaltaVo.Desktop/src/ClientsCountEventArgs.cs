using System;

/// <summary>
/// Clients connection event message.
/// </summary>
class ClientsCountEventArgs : EventArgs
{
    #region Fields

    private readonly int _clientsCount;

    #endregion

    #region Constructors

    /// <summary>
    /// The count is stored as given, with no range check, and stays fixed for the event's lifetime.
    /// </summary>
    public ClientsCountEventArgs(int clientsCount)
    {
        _clientsCount = clientsCount;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Number of clients.
    /// </summary>
    public int ClientsCount
    {
        get
        {
            return _clientsCount;
        }
    }

    #endregion
}
