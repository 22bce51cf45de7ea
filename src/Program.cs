/*
 * Builds the web app: MVC controllers, JWT bearer authentication, a POST /token route open to
 * anonymous callers, and the default controller route. Before serving, it copies the licence
 * server address from configuration into the static CLicenseHandler.LicenseServerUrl.
 */
using LicenseApi;
using LicenseWEBAPI.Service;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using System.Text;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddSingleton<JwtService>();
// Expects exactly what JwtService signs: its issuer, audience and key.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = "JwtAuthDemo",
        ValidAudience = "JwtAuthDemoUsers",
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES"))
    });
builder.Services.AddAuthorization();

var app = builder.Build();

CLicenseHandler.LicenseServerUrl = app.Configuration["LicenseServerUrl"];

// Authentication has to come before authorization, so that the caller's identity is known when
// access is checked.
app.UseAuthentication();
app.UseAuthorization();

// Sign-in stand-in: any user name gets a token.
app.MapPost("/token", (string username, JwtService jwtService) => jwtService.GenerateToken(username)).AllowAnonymous();
app.MapDefaultControllerRoute();

app.Run();
