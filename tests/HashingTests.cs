/*
 * Tests the BCrypt hashing and salt services against a local HTTP listener that answers each
 * request with its own unescaped query string, so a salt service built on such a URL receives
 * exactly the salt a test chose. Salt fetching, chained BCrypt hashing, email cleaning, the
 * empty-string result on bad input and MEF composition are each checked.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Atlassian.Api.Hash;
using Atlassian.Hash.BCrypt;
using Xunit;

public class HashingTests
{
    private const string Salt = "$2a$06$If6bvum7DFjUnE9p2uDeDu";
    private const string AbcHash = "0YHzrHM6tf.iqN8.yx.jNN1ILEf7h0i";
    private const string OtherSalt = "$2a$04$EGdrhbKUv8Oc9vGiXX0HQO";

    /// <summary>
    /// Started once when the class is first used, and shared by every test.
    /// </summary>
    private static readonly string Server = StartServer();

    // serves the text of the request's query string
    private static string StartServer()
    {
        var prefix = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                // Only the query is returned, unescaped, which undoes the escaping done in
                // SaltService below.
                var body = Encoding.UTF8.GetBytes(Uri.UnescapeDataString(context.Request.Url.Query.TrimStart('?')));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        return prefix;
    }

    private static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        // The port is released so that HttpListener can bind it next.
        socket.Stop();
        return port;
    }

    private static AtlassianSaltService SaltService(string salt) =>
        new AtlassianSaltService(Server + "?" + Uri.EscapeDataString(salt));

    private static string Hash(string salt, string source) =>
        new IterativeBCryptHashingService(SaltService(salt)).Hash(source);

    [Fact]
    public void GetCurrentSaltReturnsTheServedSaltTrimmed()
    {
        Assert.Equal(Salt, SaltService(" " + Salt + "\n").GetCurrentSalt());
    }

    [Fact]
    public void GetCurrentSaltIsEmptyWhenItCannotGetASalt()
    {
        Assert.Equal("", new AtlassianSaltService(" ").GetCurrentSalt());
        Assert.Equal("", SaltService("not a salt").GetCurrentSalt());
        // Nothing listens on a freshly freed port, so the fetch fails.
        Assert.Equal("", new AtlassianSaltService($"http://127.0.0.1:{FreePort()}/").GetCurrentSalt());
        Assert.Equal("url", Assert.Throws<ArgumentNullException>(() => new AtlassianSaltService(null)).ParamName);
    }

    [Fact]
    public void HashRunsTheSaltThroughBCrypt()
    {
        Assert.Equal(Salt + AbcHash, Hash(Salt, "abc"));
    }

    [Fact]
    public void HashRunsInstructionsLastToFirstAndReusesTheSaltBefore()
    {
        // Worked case: Salt hashes abc to Salt + AbcHash, then OtherSalt hashes AbcHash; the
        // result lists both salts before that last hash part.
        var other = Hash(OtherSalt, AbcHash).Substring(OtherSalt.Length);
        Assert.Equal(OtherSalt + Salt + other, Hash(OtherSalt + Salt, "abc"));

        // A bare $2a$04$ has no salt of its own, so it takes the salt of the instruction after it,
        // with its own cost.
        var reused = Hash("$2a$04$If6bvum7DFjUnE9p2uDeDu", AbcHash).Substring(Salt.Length);
        Assert.Equal("$2a$04$" + Salt + reused, Hash("$2a$04$" + Salt, "abc"));
    }

    [Fact]
    public void HashIsEmptyForABadSalt()
    {
        Assert.Equal("", Hash("", "abc"));
        // Two characters short of Salt's 22-character salt.
        Assert.Equal("", Hash("$2a$06$If6bvum7DFjUnE9p2uDe", "abc"));
        // A trailing bare prefix has no later salt to reuse.
        Assert.Equal("", Hash(Salt + "$2a$04$", "abc"));
    }

    [Fact]
    public void HashEmailHashesTheCleanedAddress()
    {
        var service = new IterativeBCryptHashingService(SaltService(Salt));
        // Cleaning lowercases the address, drops dots before the @ and cuts the +tag.
        Assert.Equal(service.Hash("foobar@example.com"), service.HashEmail("Foo.Bar+news@Example.com"));
        Assert.Equal("", service.HashEmail(" "));
    }

    [Fact]
    public void CleanEmailFollowsItsRules()
    {
        // Dots in the domain stay; everything from the first + up to the @ goes.
        Assert.Equal("foobar@mail.example.com", IterativeBCryptHashingService.CleanEmail("Foo.Bar+news+more@Mail.Example.com"));
        Assert.Equal("", IterativeBCryptHashingService.CleanEmail("foo.example.com"));
        Assert.Equal("", IterativeBCryptHashingService.CleanEmail("a@b@example.com"));
    }

    [Fact]
    public void ContainerComposesTheHashingServiceWithItsSaltService()
    {
        using var container = new CompositionContainer(new AssemblyCatalog(typeof(IterativeBCryptHashingService).Assembly));
        var service = Assert.IsType<IterativeBCryptHashingService>(container.GetExportedValue<IHashingService>());
        Assert.IsType<AtlassianSaltService>(service.BCryptSaltService);
    }
}
