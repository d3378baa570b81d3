// Stand-in for System.DirectoryServices.Protocols.LdapConnection (Mono ships only an empty shell):
// connects, binds and searches through Mono's Novell.Directory.Ldap. Negotiate stands for Windows
// sign-in, which these machines lack: with a credential it is a simple bind with that account and
// password, without one (the process's own identity) the connection stays anonymous.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
    public abstract class DirectoryIdentifier
    {
    }

    public class LdapDirectoryIdentifier : DirectoryIdentifier
    {
        /// <summary>A server name may carry its port: "host:port".</summary>
        public LdapDirectoryIdentifier(string server) : this(server, N.LdapConnection.DEFAULT_PORT)
        {
        }

        public LdapDirectoryIdentifier(string server, int portNumber)
        {
            Servers = new[] {server};
            PortNumber = portNumber;
        }

        public string[] Servers { get; }

        public int PortNumber { get; }
    }

    /// <summary>
    /// Only SecureSocketLayer exists here; .NET's LdapSessionOptions also carries settings such as
    /// ProtocolVersion, ReferralChasing and Sealing, which this stub lacks.
    /// </summary>
    public class LdapSessionOptions
    {
        /// <summary>Handed to Novell's connection when it connects.</summary>
        public bool SecureSocketLayer { get; set; }
    }

    public class LdapConnection : IDisposable
    {
        private readonly N.LdapConnection connection = new N.LdapConnection();
        private NetworkCredential credential;
        private bool bound;

        public LdapConnection(string server) : this(new LdapDirectoryIdentifier(server))
        {
        }

        public LdapConnection(LdapDirectoryIdentifier identifier) : this(identifier, null)
        {
        }

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential) : this(identifier, credential, AuthType.Negotiate)
        {
        }

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType)
        {
            Directory = identifier;
            this.credential = credential;
            AuthType = authType;
        }

        public DirectoryIdentifier Directory { get; }

        public AuthType AuthType { get; set; }

        public NetworkCredential Credential
        {
            set { credential = value; }
        }

        public LdapSessionOptions SessionOptions { get; } = new LdapSessionOptions();

        /// <summary>Basic, and Negotiate with a credential: simple bind as the credential's user name (a DN here). Else anonymous.</summary>
        public void Bind()
        {
            Connect();
            var simple = AuthType == AuthType.Basic || (AuthType == AuthType.Negotiate && credential != null && !string.IsNullOrEmpty(credential.UserName));
            try
            {
                if (simple)
                    connection.Bind(N.LdapConnection.Ldap_V3, credential == null ? "" : credential.UserName, credential == null ? "" : credential.Password);
                else if (connection.Bound)
                    connection.Bind(N.LdapConnection.Ldap_V3, null, (string) null);
            }
            catch (N.LdapException e)
            {
                throw Translate(e);
            }
            bound = true;
        }

        public DirectoryResponse SendRequest(DirectoryRequest request)
        {
            var searchRequest = request as SearchRequest;
            // Add, modify, delete, compare and all other request types throw NotSupportedException
            // in this stub, while .NET's LdapConnection sends every one of them.
            if (searchRequest == null) throw new NotSupportedException("Only search requests are supported here.");
            if (!bound) Bind();
            else Connect();

            var constraints = new N.LdapSearchConstraints {MaxResults = 0, BatchSize = 0, ReferralFollowing = false, TimeLimit = 30000};
            var controls = request.Controls.Cast<DirectoryControl>()
                .Select(control => new N.LdapControl(control.Type, control.IsCritical, Copy<sbyte>(control.GetValue()))).ToArray();
            if (controls.Length > 0) constraints.setControls(controls);

            var entries = new List<SearchResultEntry>();
            N.LdapResponse done;
            try
            {
                var attributes = searchRequest.Attributes.Count == 0 ? null : searchRequest.Attributes.Cast<string>().ToArray();
                var queue = connection.Search(searchRequest.DistinguishedName ?? "", (int) searchRequest.Scope,
                    searchRequest.Filter == null ? "(objectClass=*)" : searchRequest.Filter.ToString(), attributes, false, (N.LdapSearchQueue) null, constraints);
                while (true)
                {
                    var message = queue.getResponse();
                    var result = message as N.LdapSearchResult;
                    if (result != null) entries.Add(ToEntry(result.Entry));
                    done = message as N.LdapResponse;
                    if (done != null || message == null) break;
                }
            }
            catch (N.LdapException e)
            {
                throw Translate(e);
            }
            if (done == null) throw new LdapException(N.LdapException.SERVER_DOWN, ErrorMessages.For(N.LdapException.SERVER_DOWN));

            var responseControls = (done.Controls ?? new N.LdapControl[0]).Select(ToControl).ToArray();
            var response = new SearchResponse(string.IsNullOrEmpty(done.ErrorMessage) ? null : done.ErrorMessage,
                responseControls, new SearchResultEntryCollection(entries));
            // The SearchResponse built above is dropped here, because this stub's
            // DirectoryOperationException carries only a message, while .NET's keeps the failed
            // response in its Response property.
            if (done.ResultCode != N.LdapException.SUCCESS) throw new DirectoryOperationException(ErrorMessages.For(done.ResultCode));
            return response;
        }

        /// <summary>
        /// Novell's reader thread dies, taking the process with it, when the stream is closed under a
        /// read; so its socket is shut down first (the reader ends on end of stream), then it disconnects.
        /// </summary>
        public void Dispose()
        {
            if (!connection.Connected) return;
            const Reflection.BindingFlags field = Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic;
            var conn = typeof(N.LdapConnection).GetField("conn", field).GetValue(connection);
            var socket = (TcpClient) conn.GetType().GetField("socket", field).GetValue(conn);
            var reader = (Threading.Thread) conn.GetType().GetField("reader", field).GetValue(conn);
            if (socket != null) socket.Client.Shutdown(SocketShutdown.Both);
            if (reader != null) reader.Join(1000);
            try
            {
                connection.Disconnect();
            }
            catch (N.LdapException)
            {
            }
        }

        private void Connect()
        {
            if (connection.Connected) return;
            var identifier = (LdapDirectoryIdentifier) Directory;
            var server = identifier.Servers == null ? null : identifier.Servers.FirstOrDefault();
            if (string.IsNullOrEmpty(server)) throw new LdapException(N.LdapException.SERVER_DOWN, ErrorMessages.For(N.LdapException.SERVER_DOWN));
            var port = identifier.PortNumber;
            var colon = server.LastIndexOf(':');
            if (colon > 0)
            {
                port = int.Parse(server.Substring(colon + 1));
                server = server.Substring(0, colon);
            }
            try
            {
                connection.SecureSocketLayer = SessionOptions.SecureSocketLayer;
                connection.Connect(server, port);
            }
            catch (N.LdapException)
            {
                throw new LdapException(N.LdapException.SERVER_DOWN, ErrorMessages.For(N.LdapException.SERVER_DOWN));
            }
        }

        private static LdapException Translate(N.LdapException e)
        {
            var code = e.ResultCode == N.LdapException.CONNECT_ERROR ? N.LdapException.SERVER_DOWN : e.ResultCode;
            return new LdapException(code, ErrorMessages.For(code));
        }

        private static SearchResultEntry ToEntry(N.LdapEntry entry)
        {
            var attributes = new List<DirectoryAttribute>();
            foreach (N.LdapAttribute attribute in entry.getAttributeSet())
            {
                var values = (attribute.ByteValueArray ?? new sbyte[0][]).Select(value => DirectoryAttribute.Decode(Copy<byte>(value))).ToArray();
                attributes.Add(new DirectoryAttribute(attribute.Name, values));
            }
            return new SearchResultEntry(entry.DN, new SearchResultAttributeCollection(attributes));
        }

        /// <summary>Novell's values are sbyte[]; a real copy (not a cast) keeps the array's own type right.</summary>
        private static T[] Copy<T>(Array value)
        {
            if (value == null) return null;
            var copy = new T[value.Length];
            Buffer.BlockCopy(value, 0, copy, 0, value.Length);
            return copy;
        }

        private static DirectoryControl ToControl(N.LdapControl control)
        {
            var value = Copy<byte>(control.getValue());
            // Only the paged results control becomes a class of its own in this stub; .NET also
            // returns typed controls for sort, VLV and DirSync responses, which come back here as
            // plain DirectoryControl.
            return control.ID == "1.2.840.113556.1.4.319"
                ? new PageResultResponseControl(control.Critical, value)
                : new DirectoryControl(control.ID, value, control.Critical);
        }
    }
}
