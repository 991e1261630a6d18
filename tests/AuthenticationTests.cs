/*
 * Tests sign-in and token checks against the shared host from the "Host" collection. A sign-in
 * yields a JWT that carries the user id and role, and a wrong password or unknown login yields
 * null. A service call goes through only with an unexpired token signed with the configured
 * SigningKey and carrying the configured issuer and audience. Tokens for the refusal cases are
 * built locally by Token.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.ServiceModel;
using System.Text;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.MasterDataService.Contracts.ServiceContracts;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Jalbeno.Tests
{
    [Collection("Host")]
    public class AuthenticationTests
    {
        private readonly HostFixture m_host;

        public AuthenticationTests(HostFixture host)
        {
            m_host = host;
        }

        [Fact]
        public void SignInGivesATokenOnlyForTheRightPassword()
        {
            var user = m_host.CreateUser("Staff");

            // The token is only decoded here, not validated, so the test reads the claims that
            // sign-in wrote.
            var token = new JwtSecurityTokenHandler().ReadJwtToken(user.Token);
            Assert.Equal(user.UserId.ToString(), token.Claims.Single(c => c.Type == ClaimTypes.NameIdentifier).Value);
            Assert.Equal("Staff", token.Claims.Single(c => c.Type == ClaimTypes.Role).Value);
            Assert.Null(m_host.SignIn(user.LoginName, "wrong"));
            Assert.Null(m_host.SignIn("nobody" + Guid.NewGuid(), "secret"));
        }

        [Fact]
        public void MasterDataListsSeasonsForASignedInCaller()
        {
            var name = "Season " + Guid.NewGuid();
            m_host.Db.Insert("ts_dataseason", new { name, start = new DateTime(2030, 8, 1), ende = new DateTime(2031, 7, 31) });

            var season = m_host.Call<IMasterDataService, Season[]>("MasterDataService.svc", m_host.CreateUser().Token, s => s.GetSeasons())
                .Single(s => s.Name == name);

            Assert.Equal(new DateTime(2030, 8, 1), season.Period.Start);
            Assert.Equal(new DateTime(2031, 7, 31), season.Period.End);
        }

        [Fact]
        public void CallsWithoutAValidTokenAreRefused()
        {
            // Reads the service's own signing key from the host settings, so locally built tokens
            // can match or deliberately miss what the service expects.
            var key = m_host.SettingElement("DataServiceOptionsConfiguration").Descendants("SigningKey").Single().Value;
            // Expires an hour ago; Token sets notBefore two hours earlier, so the token was valid
            // only from three hours ago until one hour ago.
            var expired = Token(key, DateTime.UtcNow.AddHours(-1));
            // Unexpired but signed with a different key, so only the signature check can reject
            // it.
            var otherKey = Token(new string('x', 40), DateTime.UtcNow.AddHours(1));

            // Covers a missing token, a malformed string, an expired token and a wrong signature,
            // and all must fail with the same fault message.
            foreach (var token in new[] { null, "not-a-token", expired, otherKey })
            {
                var fault = Assert.Throws<FaultException>(() => m_host.Call<IMasterDataService>("MasterDataService.svc", token, s => s.GetSeasons()));
                Assert.Equal("Access is denied.", fault.Message);
            }

            // Same key and a future expiry must succeed, which shows that the refusals above came
            // from the token and not from the call itself.
            Assert.NotNull(m_host.Call<IMasterDataService, object>("MasterDataService.svc", Token(key, DateTime.UtcNow.AddHours(1)), s => s.GetSeasons()));
        }

        /// <summary>
        /// Builds an HS256 JWT with one NameIdentifier claim, valid for the two hours before
        /// expires; issuer and audience come from the only child element of the options setting,
        /// and Single throws if there is not exactly one.
        /// </summary>
        private string Token(string key, DateTime expires)
        {
            var options = m_host.SettingElement("DataServiceOptionsConfiguration").Elements().Single();
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256);
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(options.Element("Issuer").Value, options.Element("Audience").Value,
                new[] { new Claim(ClaimTypes.NameIdentifier, "1") }, expires.AddHours(-2), expires, credentials));
        }
    }
}
