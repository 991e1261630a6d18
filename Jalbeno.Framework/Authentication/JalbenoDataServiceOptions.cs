using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Jalbeno.Framework.Authentication
{
    /// <summary>
    /// The token settings of the data services as written in the application settings.
    /// </summary>
    public class JalbenoDataServiceOptionsConfigurationSection
    {
        public string SigningKey { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }
    }

    /// <summary>
    /// The type of the DataServiceOptionsConfiguration application setting (serialized as XML).
    /// </summary>
    public class JalbenoDataServiceOptionsConfiguration : JalbenoDataServiceOptionsConfigurationSection
    {
    }

    /// <summary>
    /// The key, issuer and audience with which tokens are signed and validated.
    /// </summary>
    public class JalbenoDataServiceOptions
    {
        public JalbenoDataServiceOptions(JalbenoDataServiceOptionsConfigurationSection configuration)
        {
            Issuer = configuration?.Issuer;
            Audience = configuration?.Audience;
            if (!string.IsNullOrEmpty(configuration?.SigningKey))
            {
                SigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration.SigningKey));
            }
        }

        public SecurityKey SigningKey { get; }
        public string Issuer { get; }
        public string Audience { get; }

        public SigningCredentials SigningCredentials => new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256);

        public TokenValidationParameters TokenValidationParameters => new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = SigningKey,
            ValidIssuer = Issuer,
            ValidAudience = Audience,
            ValidateLifetime = true
        };
    }
}
