// Stand-in for the OpenID Connect sign-in server (not served here): authorization code with PKCE, refresh tokens, RS256 JWTs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public class Oidc
    {
        public const string ClientId = "nordavio.mobile";
        public const string RedirectUri = "nordavio://callback";
        public const string ApiAudience = "nordavio.api";
        private const int CodeLifetime = 300;
        private const int IdTokenLifetime = 300;
        private static readonly string[] FormFields = { "client_id", "redirect_uri", "response_type", "scope", "state", "nonce", "code_challenge", "code_challenge_method" };

        private readonly List<User> users;
        private readonly int tokenLifetime;
        private readonly RSA key = RSA.Create(2048);
        private readonly string keyId;
        private readonly ConcurrentDictionary<string, Grant> codes = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> refreshTokens = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, bool> issuers = new ConcurrentDictionary<string, bool>();

        public Oidc(List<User> users, int tokenLifetime)
        {
            this.users = users;
            this.tokenLifetime = tokenLifetime;
            keyId = Base64Url(SHA256.HashData(key.ExportParameters(false).Modulus)).Substring(0, 16);
        }

        private class Grant
        {
            public User User;
            public string ClientId;
            public string RedirectUri;
            public string Scope;
            public string Nonce;
            public string CodeChallenge;
            public long AuthTime;
            public long Expires;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/.well-known/openid-configuration", (HttpContext context) =>
            {
                var issuer = Issuer(context);
                return Results.Json(new Dictionary<string, object>
                {
                    ["issuer"] = issuer,
                    ["authorization_endpoint"] = issuer + "/connect/authorize",
                    ["token_endpoint"] = issuer + "/connect/token",
                    ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                    ["jwks_uri"] = issuer + "/.well-known/jwks",
                    ["response_types_supported"] = new[] { "code" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                    ["code_challenge_methods_supported"] = new[] { "S256" },
                    ["scopes_supported"] = new[] { "openid", "profile", "offline_access" },
                    ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                    ["token_endpoint_auth_methods_supported"] = new[] { "none" }
                });
            });

            app.MapGet("/.well-known/jwks", () =>
            {
                var parameters = key.ExportParameters(false);
                return Results.Json(new
                {
                    keys = new[]
                    {
                        new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, n = Base64Url(parameters.Modulus), e = Base64Url(parameters.Exponent) }
                    }
                });
            });

            // Only POST is mapped here, and it expects the user name and password in the same form
            // as the authorization request; the sign-in page is sent only after a failed attempt.
            // OpenID Connect requires an authorization endpoint to accept GET as well as POST.
            app.MapPost("/connect/authorize", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var fields = FormFields.ToDictionary(f => f, f => (string)form[f]);
                var problem = CheckRequest(fields);
                if (problem != null)
                {
                    // Every failed check here answers 400 with a plain message. OAuth 2.0 rejects
                    // on the spot only when client_id or redirect_uri is wrong; once those two are
                    // valid, it returns errors to the redirect URI as error and state parameters.
                    return Results.BadRequest(problem);
                }
                string username = form["username"];
                var user = users.FirstOrDefault(u => string.Equals(u.username, username, StringComparison.OrdinalIgnoreCase) && u.password == form["password"]);
                if (user == null)
                {
                    return Page(context, fields, username);
                }
                var now = Now();
                var code = NewHandle();
                codes[code] = new Grant
                {
                    User = user,
                    ClientId = fields["client_id"],
                    RedirectUri = fields["redirect_uri"],
                    Scope = fields["scope"] ?? string.Empty,
                    Nonce = fields["nonce"],
                    CodeChallenge = fields["code_challenge"],
                    AuthTime = now,
                    Expires = now + CodeLifetime
                };
                var location = fields["redirect_uri"] + "?code=" + Uri.EscapeDataString(code);
                if (!string.IsNullOrEmpty(fields["state"]))
                {
                    location += "&state=" + Uri.EscapeDataString(fields["state"]);
                }
                return Results.Redirect(location);
            });

            app.MapPost("/connect/token", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                context.Response.Headers["Cache-Control"] = "no-store";
                string clientId = form["client_id"];
                string grantType = form["grant_type"];
                Grant grant;
                if (grantType == "authorization_code")
                {
                    if (!codes.TryRemove((string)form["code"] ?? string.Empty, out grant) || grant.Expires < Now()
                        || grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"]
                        || Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes((string)form["code_verifier"] ?? string.Empty))) != grant.CodeChallenge)
                    {
                        return Error("invalid_grant");
                    }
                }
                else if (grantType == "refresh_token")
                {
                    // A refresh request's scope field is ignored here, so the new tokens always
                    // carry the scope first granted, while OAuth 2.0 lets the client ask for a
                    // narrower one. Because that scope held offline_access, each use swaps the
                    // removed refresh token for a new one from Tokens.
                    if (!refreshTokens.TryRemove((string)form["refresh_token"] ?? string.Empty, out grant) || grant.ClientId != clientId)
                    {
                        return Error("invalid_grant");
                    }
                }
                else
                {
                    return Error("unsupported_grant_type");
                }
                return Results.Json(Tokens(context, grant, grantType == "authorization_code"));
            });

            // Userinfo is mapped for GET only, where OpenID Connect requires the endpoint to
            // accept POST as well.
            app.MapGet("/connect/userinfo", (HttpContext context) =>
            {
                var subject = Subject(context);
                var user = users.FirstOrDefault(u => subject != null && Store.SameUser(u.id, subject));
                if (user == null)
                {
                    context.Response.Headers["WWW-Authenticate"] = "Bearer";
                    return Results.Unauthorized();
                }
                return Results.Json(new { sub = user.id, name = user.name, preferred_username = user.username });
            });
        }

        // The subject of a valid access token in the Authorization header, or null.
        public string Subject(HttpContext context)
        {
            string header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var parts = header.Substring(7).Trim().Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            try
            {
                using (var head = JsonDocument.Parse(FromBase64Url(parts[0])))
                {
                    if (!head.RootElement.TryGetProperty("alg", out var alg) || alg.GetString() != "RS256")
                    {
                        return null;
                    }
                }
                var signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
                if (!key.VerifyData(signed, FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    return null;
                }
                using (var payload = JsonDocument.Parse(FromBase64Url(parts[1])))
                {
                    var claims = payload.RootElement;
                    if (!issuers.ContainsKey(claims.GetProperty("iss").GetString())
                        || claims.GetProperty("aud").GetString() != ApiAudience
                        || claims.GetProperty("exp").GetInt64() <= Now())
                    {
                        return null;
                    }
                    return claims.GetProperty("sub").GetString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string CheckRequest(Dictionary<string, string> fields)
        {
            if (fields["client_id"] != ClientId)
            {
                return "unknown client_id";
            }
            if (fields["redirect_uri"] != RedirectUri)
            {
                return "redirect_uri not registered for the client";
            }
            if (fields["response_type"] != "code")
            {
                return "response_type must be code";
            }
            if (string.IsNullOrEmpty(fields["code_challenge"]) || fields["code_challenge_method"] != "S256")
            {
                return "PKCE with code_challenge_method S256 is required";
            }
            return null;
        }

        // The sign-in page again after a wrong user name or password.
        private static IResult Page(HttpContext context, Dictionary<string, string> fields, string username)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>Sign in</title></head>\n<body>\n<h1>Sign in to NordaVio</h1>\n");
            html.Append("<p class=\"error\">Invalid user name or password.</p>\n");
            html.Append("<form method=\"post\" action=\"" + WebUtility.HtmlEncode(context.Request.PathBase + context.Request.Path) + "\">\n");
            html.Append("<label>User name <input type=\"text\" name=\"username\" value=\"" + WebUtility.HtmlEncode(username ?? string.Empty) + "\"></label>\n");
            html.Append("<label>Password <input type=\"password\" name=\"password\"></label>\n");
            foreach (var field in fields.Where(f => f.Value != null))
            {
                html.Append("<input type=\"hidden\" name=\"" + field.Key + "\" value=\"" + WebUtility.HtmlEncode(field.Value) + "\">\n");
            }
            html.Append("<button type=\"submit\">Sign in</button>\n</form>\n</body>\n</html>\n");
            return Results.Content(html.ToString(), "text/html; charset=utf-8");
        }

        private Dictionary<string, object> Tokens(HttpContext context, Grant grant, bool withIdToken)
        {
            var issuer = Issuer(context);
            issuers[issuer] = true;
            var now = Now();
            var result = new Dictionary<string, object>
            {
                ["access_token"] = Jwt(new Dictionary<string, object>
                {
                    ["iss"] = issuer,
                    ["aud"] = ApiAudience,
                    ["sub"] = grant.User.id,
                    ["name"] = grant.User.name,
                    ["scope"] = grant.Scope,
                    ["iat"] = now,
                    ["exp"] = now + tokenLifetime,
                    ["jti"] = Guid.NewGuid().ToString("N")
                }),
                ["token_type"] = "Bearer",
                ["expires_in"] = tokenLifetime,
                ["scope"] = grant.Scope
            };
            if (withIdToken && grant.Scope.Split(' ').Contains("openid"))
            {
                var claims = new Dictionary<string, object>
                {
                    ["iss"] = issuer,
                    ["aud"] = grant.ClientId,
                    ["sub"] = grant.User.id,
                    ["name"] = grant.User.name,
                    ["preferred_username"] = grant.User.username,
                    ["iat"] = now,
                    ["nbf"] = now,
                    ["exp"] = now + IdTokenLifetime,
                    ["auth_time"] = grant.AuthTime
                };
                if (!string.IsNullOrEmpty(grant.Nonce))
                {
                    claims["nonce"] = grant.Nonce;
                }
                result["id_token"] = Jwt(claims);
            }
            if (grant.Scope.Split(' ').Contains("offline_access"))
            {
                var refreshToken = NewHandle();
                refreshTokens[refreshToken] = grant;
                result["refresh_token"] = refreshToken;
            }
            return result;
        }

        private string Jwt(Dictionary<string, object> claims)
        {
            var header = new Dictionary<string, object> { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = keyId };
            var signed = Base64Url(JsonSerializer.SerializeToUtf8Bytes(header)) + "." + Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
            var signature = key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signed + "." + Base64Url(signature);
        }

        private static IResult Error(string error)
        {
            return Results.Json(new { error }, statusCode: StatusCodes.Status400BadRequest);
        }

        private static string Issuer(HttpContext context)
        {
            return context.Request.Scheme + "://" + context.Request.Host;
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string NewHandle()
        {
            return Base64Url(RandomNumberGenerator.GetBytes(32));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }
}
