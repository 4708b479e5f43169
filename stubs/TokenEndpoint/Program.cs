// Stand-in for the OAuth 2.0 token endpoint of the mail and cloud-drive providers (a sign-in service that can't be had here).
// POST /token trades an authorization code (grant_type=authorization_code, code) or a refresh token (grant_type=refresh_token,
// refresh_token) for a new access token and refresh token. Start: dotnet TokenEndpoint.dll --urls http://127.0.0.1:7120
var app = WebApplication.Create(args);
app.MapPost("/token", (HttpRequest request) =>
{
    var form = request.Form;
    string credential = form["grant_type"] == "authorization_code" ? form["code"] : form["grant_type"] == "refresh_token" ? form["refresh_token"] : "";
    return string.IsNullOrEmpty(credential) ? Results.BadRequest(new { error = "invalid_grant" })
        : Results.Ok(new { access_token = Guid.NewGuid().ToString("N"), refresh_token = Guid.NewGuid().ToString("N"), expires_in = 3600, token_type = "Bearer" });
});
app.Run();
