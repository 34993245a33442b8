/*
 * Tests that post requests to the running server's gateway through the shared ServerFixture and
 * check the refusals it gives before any job runs. The refusals cover an unknown or badly formed
 * method, a missing timestamp, an empty body, a sign that does not open, and web calls with no
 * token, a mismatched token, an expired token or an unknown account set. Most requests go through
 * Call, which seals the content and prefixes the method name. Post sends raw JSON so that single
 * fields can be left out or spoiled.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelriDor.MiniAppService.Tests
{
    /// <summary>The gateway's own replies: the stages before a job runs.</summary>
    [Collection("server")]
    public class GatewayTests
    {
        /// <summary>
        /// One fixture serves every class in the "server" collection, so all tests share its
        /// account set, login U0001 and token.
        /// </summary>
        private readonly ServerFixture _server;

        public GatewayTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void UnknownServiceAndUnknownMethodAreRefusedByTheParser()
        {
            // Call prefixes "FxMiniAppService.", so the first method has an unknown service and
            // the second has a known service with an unknown method; both get the same message.
            Assert.Equal("解析：请求的Method不存在！", (string)_server.Call("NoSuchService.UserLogin", new { })["Msg"]);
            Assert.Equal("解析：请求的Method不存在！", (string)_server.Call("System.NoSuchMethod", new { })["Msg"]);
            // Raw JSON with a timestamp but a method that has no dot, so the format refusal comes
            // before any lookup.
            Assert.Equal("解析：请求的Method格式不正确！", (string)_server.Post("{\"method\":\"nodot\",\"timestamp\":\"1\"}")["Msg"]);
        }

        [Fact]
        public void MissingTimestampIsRefusedBeforeParsing()
        {
            // The method is valid and only the timestamp is missing, so the refusal carries Code
            // "Error" with the timestamp message.
            JObject reply = _server.Post("{\"method\":\"FxMiniAppService.System.TestServer\",\"version\":\"1.0\"}");
            Assert.Equal("Error", (string)reply["Code"]);
            Assert.Equal("时间戳缺失！", (string)reply["Msg"]);
        }

        [Fact]
        public void EmptyBodyIsRefusedBeforeParsing()
        {
            // An empty body has no timestamp either, yet it gets the missing-method message, so
            // the method check comes first.
            Assert.Equal("Api方法缺失！", (string)_server.Post("")["Msg"]);
        }

        [Fact]
        public void BadSignIsRefused()
        {
            // The sign is a fixed value that the fixture's DES.EncryptDES did not produce, so the
            // sign check fails before the content "x" is opened.
            JObject reply = _server.Post("{\"method\":\"FxMiniAppService.System.TestServer\",\"version\":\"1.0\",\"timestamp\":\"1\",\"sign\":\"bm90IHNlYWxlZA==\",\"content\":\"x\"}");
            Assert.Equal("签名验证失败！", (string)reply["Msg"]);
        }

        [Fact]
        public void WebCallWithoutTokenOrWithAnotherTokenIsRefused()
        {
            // With a null token the web defaults are still sent, but no authorization header is
            // set.
            JObject noToken = _server.Call("WebSystem.WebGetSysConfigData", new { }, true, null);
            Assert.Equal("NoToken", (string)noToken["Code"]);
            Assert.Equal("token丟失,请登录", (string)noToken["Msg"]);
            // A token that differs from the LoginAppKey stored for U0001 gets the same Code with a
            // different message from a missing token.
            JObject otherToken = _server.Call("WebSystem.WebGetSysConfigData", new { }, true, "not-the-stored-token");
            Assert.Equal("NoToken", (string)otherToken["Code"]);
            Assert.Equal("登录已失效，请重新登录", (string)otherToken["Msg"]);
        }

        [Fact]
        public void WebCallWithAnExpiredTokenOrAnUnknownAccountSetIsRefused()
        {
            // The token is signed with the server's own secret but its exp is one day past, so
            // only its expiry can fail.
            string expired = Validation.JwtHelper.SetJwtEncode(new System.Collections.Generic.Dictionary<string, object> { { "LoginID", "U0099" }, { "exp", System.DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds() } }, Validation.JwtHelper.JWT_SECRET);
            // It is stored as U0099's LoginAppKey so that it matches the stored key, which leaves
            // expiry as the only cause of refusal.
            _server.Account("INSERT INTO Aps_Sys_User (LoginID, UserName, LoginAppKey, IsStop, Deleted) VALUES ('U0099', 'late', @expired, 0, 0)", new { expired });
            // Call fills in only the fields that are absent, so LoginID U0099 replaces the
            // fixture's U0001.
            JObject reply = _server.Call("WebSystem.WebGetSysConfigData", new { LoginID = "U0099" }, true, expired);
            Assert.Equal("NoToken", (string)reply["Code"]);
            Assert.Contains("Token has expired", (string)reply["Msg"]);
            // This call uses the fixture's valid token, and AGUID replaces the fixture's own, so
            // the refusal comes from the account-set lookup.
            JObject unknownSet = _server.Call("WebSystem.WebGetSysConfigData", new { AGUID = "no-such-set" }, true);
            Assert.Equal("账套错误", (string)unknownSet["Msg"]);
        }
    }
}
