// Stand-in for the DorsaZo license server, which can't be had here. It answers the client's
// activate, verify and deactivate requests and always refuses: PRODUCT_MISMATCH when the product
// name is not its own Licensing:ProductName setting, otherwise an unknown key. It accepts no key.
var app = WebApplication.CreateBuilder(args).Build();
var productName = app.Configuration["Licensing:ProductName"] ?? "DorsaZo";

foreach (var action in new[] { "activate", "verify", "deactivate" })
{
    app.MapPost("/api/licenses/" + action, (LicenseRequest request) => Results.Json(
        request.ProductName == productName
            ? new { error = "UNKNOWN_KEY", message = "The license server does not know this key." }
            : new { error = "PRODUCT_MISMATCH", message = $"This license server serves {productName}, not {request.ProductName}." },
        statusCode: StatusCodes.Status403Forbidden));
}

app.Run();

internal sealed record LicenseRequest(string Key, string ProductName, string? InstanceName, string? InstanceId);
