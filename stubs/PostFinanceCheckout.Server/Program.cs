// Stand-in for the PostFinance Checkout service: creates and reads transactions (kept in memory), gives the
// payment page URL, and serves the payment page, whose Pay goes to the success URL and Cancel to the failed URL.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;

namespace PostFinanceCheckout.Server;

public class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var transactions = new ConcurrentDictionary<long, JsonObject>();
        long lastId = 0;

        JsonObject Find(long spaceId, long id) =>
            transactions.TryGetValue(id, out var transaction) && (long)transaction["spaceId"] == spaceId ? transaction : null;

        //every API call names its application user and carries a MAC of the request
        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            string.IsNullOrEmpty(context.HttpContext.Request.Headers["X-Application-User-Id"]) ||
            string.IsNullOrEmpty(context.HttpContext.Request.Headers["X-Mac"]) ? Results.Unauthorized() : await next(context));

        api.MapPost("/transaction/create", (long spaceId, JsonObject transaction) =>
        {
            // Any positive space id counts as an existing space here, unlike the real service,
            // which knows only its configured spaces.
            if (spaceId <= 0)
                return Results.NotFound($"There is no space {spaceId}.");
            if (transaction["lineItems"] is not JsonArray { Count: > 0 })
                return Results.UnprocessableEntity("A transaction needs line items.");

            var id = Interlocked.Increment(ref lastId);
            transaction["id"] = id;
            transaction["spaceId"] = spaceId;
            transaction["state"] = "PENDING";
            transactions[id] = transaction;
            return Results.Json(transaction);
        });

        api.MapGet("/transaction/read", (long spaceId, long id) =>
            Find(spaceId, id) is { } transaction ? Results.Json(transaction) : Results.NotFound());

        // The URL leads to this server's own /pay page rather than to a page hosted by
        // PostFinance.
        api.MapGet("/transaction-payment-page/payment-page-url", (long spaceId, long id, HttpRequest request) =>
            Find(spaceId, id) != null ? Results.Json($"{request.Scheme}://{request.Host}/pay/{id}") : Results.NotFound());

        app.MapGet("/pay/{id:long}", (long id) =>
        {
            if (!transactions.TryGetValue(id, out var transaction))
                return Results.NotFound();

            static string Encode(JsonNode node) => WebUtility.HtmlEncode(node?.ToString());
            var lineItems = transaction["lineItems"].AsArray();
            var rows = string.Concat(lineItems.Select(item =>
                $"<tr><td>{Encode(item["name"])}</td><td>{Encode(item["sku"])}</td><td>{Encode(item["quantity"])}</td>" +
                $"<td>{Encode(item["amountIncludingTax"])}</td><td>{Encode(item["taxes"]?[0]?["rate"])}</td></tr>"));
            var address = transaction["billingAddress"];
            return Results.Content($"""
                <!DOCTYPE html>
                <html>
                <head><title>PostFinance Checkout</title></head>
                <body>
                    <h1>Payment</h1>
                    <p>Given name: {Encode(address?["givenName"])}</p>
                    <p>Family name: {Encode(address?["familyName"])}</p>
                    <p>Gender: {Encode(address?["gender"])}</p>
                    <p>Country: {Encode(address?["country"])}</p>
                    <table>
                        <tr><th>Item</th><th>SKU</th><th>Quantity</th><th>Amount incl. tax</th><th>Tax rate</th></tr>
                        {rows}
                    </table>
                    <p>Total: {lineItems.Sum(item => (decimal)item["amountIncludingTax"])} {Encode(transaction["currency"])}</p>
                    <form method="post" action="/pay/{id}/pay"><button type="submit">Pay</button></form>
                    <form method="post" action="/pay/{id}/cancel"><button type="submit">Cancel</button></form>
                </body>
                </html>
                """, "text/html");
        });

        app.MapPost("/pay/{id:long}/{choice:regex(^(pay|cancel)$)}", (long id, string choice) =>
        {
            if (!transactions.TryGetValue(id, out var transaction))
                return Results.NotFound();

            // Pay sets FULFILL at once, skipping the AUTHORIZED and COMPLETED states that the real
            // service passes through before fulfilment.
            transaction["state"] = choice == "pay" ? "FULFILL" : "FAILED";
            return Results.Redirect((string)transaction[choice == "pay" ? "successUrl" : "failedUrl"]);
        });

        return app;
    }
}
