// Plain stand-in for the MiriTor account server (a sign-in service): the users of users.json, kept
// in memory; tokens are HS256 JWTs whose exp the client reads.
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

public class User
{
    public int id { get; set; }
    public string email { get; set; }
    public string password { get; set; }
    public int vip { get; set; }
    public string uid { get; set; }
    public string buid { get; set; }
    public DateTime created_at { get; set; }
    public double volume30days { get; set; }
}

public record Login(string email, string password);

public record Buid(string buid);

public static class Account
{
    public static void Map(WebApplication app)
    {
        var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "users.json")));
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(app.Configuration["Account:TokenSecret"]));
        var lifetime = TimeSpan.FromMinutes(app.Configuration.GetValue("Account:TokenMinutes", 30));
        var handler = new JwtSecurityTokenHandler();

        object Token(User user) => new
        {
            access_token = handler.WriteToken(handler.CreateJwtSecurityToken(
                subject: new ClaimsIdentity([new Claim("sub", user.email)]),
                expires: DateTime.UtcNow + lifetime,
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)))
        };

        // The user a valid, unexpired bearer token names, else null.
        User Holder(HttpRequest request)
        {
            try
            {
                var token = AuthenticationHeaderValue.Parse(request.Headers.Authorization).Parameter;
                var principal = handler.ValidateToken(token, new TokenValidationParameters
                {
                    IssuerSigningKey = key, ValidateIssuer = false, ValidateAudience = false, ClockSkew = TimeSpan.Zero
                }, out _);
                return users.FirstOrDefault(u => u.email == principal.FindFirst(ClaimTypes.NameIdentifier)?.Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        app.MapPost("/login", (Login login) => users.FirstOrDefault(u => u.email == login.email && u.password == login.password) is { } user
            ? Results.Ok(Token(user)) : Results.Unauthorized());
        app.MapGet("/profile", (HttpRequest request) => Holder(request) is { } user
            ? Results.Ok(new { user.id, user.email, user.vip, user.uid, user.buid, user.created_at }) : Results.Unauthorized());
        app.MapGet("/trade_volume_30d", (HttpRequest request) => Holder(request) is { } user
            ? Results.Ok(new { user.volume30days }) : Results.Unauthorized());
        app.MapPost("/extend_token", (HttpRequest request) => Holder(request) is { } user ? Results.Ok(Token(user)) : Results.Unauthorized());
        app.MapPost("/register_buid", (HttpRequest request, Buid body) =>
        {
            if (Holder(request) is not { } user)
                return Results.Unauthorized();
            user.buid = body.buid;
            return Results.Ok(new { user.buid });
        });
    }
}
