using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.StandInBackend;

/// <summary>
/// One desktop's session: its key, its connection, the web clients that joined it and the stream
/// subscriptions of both sides.
/// </summary>
public class Session(string key, string hardwareHash)
{
    public string Key { get; } = key;
    public string HardwareHash { get; } = hardwareHash;
    public string? DesktopConnectionId { get; set; }
    public HashSet<string> WebIds { get; } = new();

    /// <summary>Subscriptions by connection id, then stream type.</summary>
    public Dictionary<string, Dictionary<string, Channel<object>>> Subscriptions { get; } = new();
}

/// <summary>
/// All sessions, with the keys by hardware hash and the one-time keys; every member locks.
/// </summary>
public class Sessions
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Session> _byKey = new();
    private readonly Dictionary<string, string> _keyByHardwareHash = new();
    private readonly Dictionary<string, string> _keyByConnection = new();
    private readonly Dictionary<string, string> _oneTimeKeys = new();

    /// <summary>
    /// The requested key, else the key this hardware hash had unless a new one is asked for, else a
    /// new one. A key a live desktop of another hardware holds is refused (null).
    /// </summary>
    public Session? Start(string connectionId, string hardwareHash, StartSessionRequest request)
    {
        lock (_lock)
        {
            var key = request.SecretKey;
            if (string.IsNullOrEmpty(key) && !request.GenerateNewSecretKey)
                _keyByHardwareHash.TryGetValue(hardwareHash, out key);
            if (string.IsNullOrEmpty(key))
                do key = RandomNumberGenerator.GetInt32(100_000_000, 1_000_000_000).ToString();
                while (_byKey.ContainsKey(key));

            if (_byKey.TryGetValue(key!, out var session) && session.HardwareHash != hardwareHash
                && session.DesktopConnectionId != null)
                return null;

            if (session == null || session.HardwareHash != hardwareHash)
                _byKey[key!] = session = new Session(key!, hardwareHash);
            if (_keyByHardwareHash.TryGetValue(hardwareHash, out var previous) && previous != key)
                DropDesktopless(previous);
            _keyByHardwareHash[hardwareHash] = key!;
            Attach(session, connectionId);
            return session;
        }
    }

    /// <summary>Moves the session's desktop from its previous connection to this one.</summary>
    public Session? Reconnect(string connectionId, string? previousConnectionId, string? key)
    {
        lock (_lock)
        {
            if (key == null || !_byKey.TryGetValue(key, out var session)) return null;
            if (session.DesktopConnectionId != null && session.DesktopConnectionId != previousConnectionId) return null;
            Attach(session, connectionId);
            return session;
        }
    }

    private void Attach(Session session, string connectionId)
    {
        if (session.DesktopConnectionId != null && session.DesktopConnectionId != connectionId)
            _keyByConnection.Remove(session.DesktopConnectionId);
        session.DesktopConnectionId = connectionId;
        _keyByConnection[connectionId] = session.Key;
    }

    private void DropDesktopless(string key)
    {
        if (_byKey.TryGetValue(key, out var session) && session.DesktopConnectionId == null)
            Remove(session);
    }

    /// <summary>The session a desktop or web connection belongs to.</summary>
    public Session? Of(string connectionId)
    {
        lock (_lock)
            return _keyByConnection.TryGetValue(connectionId, out var key) ? _byKey.GetValueOrDefault(key) : null;
    }

    public string CreateOneTimeKey(Session session)
    {
        lock (_lock)
        {
            var otl = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _oneTimeKeys[otl] = session.Key;
            return otl;
        }
    }

    /// <summary>
    /// Joins a web client by session key or by a one-time key, which is used up; only a session
    /// whose desktop is connected takes it.
    /// </summary>
    public Session? Join(string webId, string? key, string? previousWebId = null)
    {
        lock (_lock)
        {
            if (key == null) return null;
            if (_oneTimeKeys.Remove(key, out var sessionKey)) key = sessionKey;
            if (!_byKey.TryGetValue(key, out var session) || session.DesktopConnectionId == null) return null;
            if (previousWebId != null && !session.WebIds.Remove(previousWebId)) return null;
            session.WebIds.Add(webId);
            _keyByConnection[webId] = session.Key;
            return session;
        }
    }

    public void Leave(string webId)
    {
        lock (_lock)
        {
            if (_keyByConnection.Remove(webId, out var key) && _byKey.TryGetValue(key, out var session))
            {
                session.WebIds.Remove(webId);
                Unsubscribe(session, webId);
            }
        }
    }

    /// <summary>The desktop's connection is gone; the session waits for it to reconnect.</summary>
    public void DesktopLost(Session session, string connectionId)
    {
        lock (_lock)
        {
            if (session.DesktopConnectionId != connectionId) return;
            session.DesktopConnectionId = null;
            _keyByConnection.Remove(connectionId);
            Unsubscribe(session, connectionId);
        }
    }

    public void Remove(Session session)
    {
        lock (_lock)
        {
            _byKey.Remove(session.Key);
            foreach (var id in session.WebIds.Append(session.DesktopConnectionId ?? ""))
                _keyByConnection.Remove(id);
            foreach (var id in session.Subscriptions.Keys.ToArray())
                Unsubscribe(session, id);
            session.DesktopConnectionId = null;
        }
    }

    public string[] WebIdsOf(Session session)
    {
        lock (_lock) return session.WebIds.ToArray();
    }

    public ChannelReader<object> Subscribe(Session session, string connectionId, string streamType, StreamOptions options)
    {
        var channel = options.Capacity > 0
            ? Channel.CreateBounded<object>(new BoundedChannelOptions(options.Capacity)
                { FullMode = (BoundedChannelFullMode)options.FullMode })
            : Channel.CreateUnbounded<object>();
        lock (_lock)
        {
            if (!session.Subscriptions.TryGetValue(connectionId, out var byType))
                session.Subscriptions[connectionId] = byType = new Dictionary<string, Channel<object>>();
            if (byType.Remove(streamType, out var old)) old.Writer.TryComplete();
            byType[streamType] = channel;
        }
        return channel.Reader;
    }

    private static void Unsubscribe(Session session, string connectionId)
    {
        if (!session.Subscriptions.Remove(connectionId, out var byType)) return;
        foreach (var channel in byType.Values) channel.Writer.TryComplete();
    }

    /// <summary>Hands a part to every subscriber of its type among the given connections.</summary>
    public async Task Publish(Session session, IEnumerable<string> connectionIds, string streamType, object part)
    {
        List<ChannelWriter<object>> writers;
        lock (_lock)
            writers = connectionIds
                .Select(id => session.Subscriptions.GetValueOrDefault(id)?.GetValueOrDefault(streamType))
                .Where(c => c != null).Select(c => c!.Writer).ToList();
        foreach (var writer in writers)
        {
            try { await writer.WriteAsync(part); }
            catch (ChannelClosedException) { }
        }
    }

    /// <summary>Sets the part's webId to the web client that sent it.</summary>
    public static object Stamp(object part, string webId)
    {
        if (part is not JsonElement { ValueKind: JsonValueKind.Object } element) return part;
        var node = JsonNode.Parse(element.GetRawText())!.AsObject();
        foreach (var name in node.Select(p => p.Key).Where(k => k.Equals("webId", StringComparison.OrdinalIgnoreCase)).ToArray())
            node.Remove(name);
        node["webId"] = webId;
        return node;
    }
}
