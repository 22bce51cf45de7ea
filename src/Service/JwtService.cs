/*
 * Issues signed JSON Web Tokens for a given username. GenerateToken builds a symmetric key from a
 * fixed UTF-8 string and adds a name claim and a fixed "User" role claim. It then sets the issuer,
 * the audience and an expiry 60 minutes ahead, and serializes the signed token to its compact
 * string form.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json.Nodes;

namespace LicenseWEBAPI.Service
{
    public class JwtService
    {
        private readonly IConfiguration _config;

        public JwtService(IConfiguration config)
        {
            _config = config;
        }

        public string GenerateToken(string username)
        {
            var key = new SymmetricSecurityKey(
                Encoding.UTF8.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES")
            );


            // Whoever validates the token must use the same key bytes, because HMAC-SHA256 signs
            // and verifies with one shared secret.
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
            new Claim(ClaimTypes.Name, username),
            new Claim(ClaimTypes.Role, "User")
        };

            // A validator that checks issuer and audience must expect exactly these two strings,
            // and the expiry makes the token lapse 60 minutes after this call.
            var token = new JwtSecurityToken(
                issuer: "JwtAuthDemo",
                audience: "JwtAuthDemoUsers", 
                claims: claims,
                expires: DateTime.Now.AddMinutes(60),
                signingCredentials: creds
            );

            // Produces the compact dot-separated header, payload and signature string.
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
