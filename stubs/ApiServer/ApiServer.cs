// Stand-in for the Yavsc API server, which can't be had here: a minimal API on 127.0.0.1 with just
// the endpoints the PostIt client calls, plus /reverse for its reverse geocoding. Data comes from
// data.json beside it (or the file named by --data); changes stay in memory. The caller is the user
// whose token the request carries as its bearer token.
using System.Globalization;
using System.Text;
using System.Text.Json;
using Yavsc.Abstract.Resources;
using Yavsc.Api.Client;

public static class ApiServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        string path = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
        var app = builder.Build();

        User? Caller(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? data.Users.FirstOrDefault(u => u.Token == header[7..]) : null;
        }

        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            Caller(context.HttpContext) is null ? Results.Unauthorized() : await next(context));

        // One of the caller's queries, as client or provider.
        int QueryIndex(long id, HttpContext context) => data.Queries.FindIndex(q => q.Id == id
            && (q.ClientName == Caller(context)!.UserName || q.ProviderName == Caller(context)!.UserName));

        IResult WithQuery(long id, HttpContext context, Func<int, IResult> found)
        {
            int i = QueryIndex(id, context);
            return i < 0 ? Results.NotFound() : found(i);
        }

        api.MapGet("/users", (string? search, HttpContext context) => !Caller(context)!.Roles.Contains("Admin")
            ? Results.StatusCode(403)
            : Results.Ok(data.Users
                .Where(u => string.IsNullOrEmpty(search) || new[] { u.UserName, u.FullName, u.Email }
                    .Any(s => s?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
                .Select(u => new UserDto(u.Id, u.UserName, u.FullName, u.Email, u.Calendar, u.Address, u.Bank))));

        api.MapGet("/files", (HttpContext context) =>
            data.Files.Where(f => f.Owner == Caller(context)!.UserName).Select(f => new UserFileDto(f.Id, f.FileName)));

        api.MapGet("/activities/{code}", (string code) =>
            data.Activities.FirstOrDefault(a => a.Code == code) is { } a ? Results.Ok(a) : Results.NotFound());

        api.MapGet("/billing/provider/ongoing", (HttpContext context) => data.Queries
            .Where(q => q.ProviderName == Caller(context)!.UserName && q.Status is not ("Done" or "Cancelled"))
            .Select(q => new BillingQuerySummaryDto(q.Id, q.Code, q.ClientName, q.ActivityName, q.Status)));

        api.MapGet("/billing/{id:long}", (long id, HttpContext context) =>
            WithQuery(id, context, i => Results.Ok(data.Queries[i])));

        api.MapPost("/billing", (BillingCommandDto command, HttpContext context) =>
        {
            if (data.Activities.FirstOrDefault(a => a.Code == command.ActivityCode) is not { } activity) return Results.BadRequest();
            long id = data.Queries.Select(q => q.Id).DefaultIfEmpty().Max() + 1;
            var query = Apply(new BillingQueryDto(id, $"{activity.Code}-{id:D4}", Caller(context)!.UserName,
                activity.ProviderName, activity.Code, activity.Name, "New", default, null, null, null, false, 0, null,
                null, null, [], []), command, activity);
            data.Queries.Add(query);
            return Results.Ok(query);
        });

        api.MapPut("/billing/{id:long}", (long id, BillingCommandDto command, HttpContext context) => WithQuery(id, context, i =>
        {
            var activity = data.Activities.First(a => a.Code == data.Queries[i].ActivityCode);
            return Results.Ok(data.Queries[i] = Apply(data.Queries[i], command, activity));
        }));

        api.MapGet("/billing/{id:long}/pdf", (long id, HttpContext context) =>
            WithQuery(id, context, i => Results.File(Pdf(Lines(data.Queries[i])), "application/pdf", data.Queries[i].Code + ".pdf")));

        api.MapGet("/billing/{id:long}/tex", (long id, HttpContext context) =>
            WithQuery(id, context, i => Results.Text(Tex(Lines(data.Queries[i])), "application/x-tex")));

        api.MapPost("/billing/{id:long}/attachments/{fileId:long}", (long id, long fileId, HttpContext context) => WithQuery(id, context, i =>
        {
            if (data.Files.FirstOrDefault(f => f.Id == fileId && f.Owner == Caller(context)!.UserName) is not { } file) return Results.NotFound();
            data.Queries[i].Attachments.RemoveAll(a => a.Id == fileId);
            data.Queries[i].Attachments.Add(new AttachmentDto(file.Id, file.FileName));
            return Results.Ok(data.Queries[i].Attachments);
        }));

        api.MapDelete("/billing/{id:long}/attachments/{fileId:long}", (long id, long fileId, HttpContext context) => WithQuery(id, context, i =>
        {
            data.Queries[i].Attachments.RemoveAll(a => a.Id == fileId);
            return Results.Ok(data.Queries[i].Attachments);
        }));

        api.MapGet("/billing/{id:long}/attachments/{fileId:long}", (long id, long fileId, HttpContext context) => WithQuery(id, context, i =>
            data.Queries[i].Attachments.Any(a => a.Id == fileId)
                ? Results.Bytes(Encoding.UTF8.GetBytes(data.Files.First(f => f.Id == fileId).Content), "application/octet-stream")
                : Results.NotFound()));

        api.MapPost("/estimates/{queryId:long}", (long queryId, HttpContext context) => WithQuery(queryId, context, i =>
        {
            var estimate = new EstimateDto(data.Estimates.Count + 1, queryId, data.Queries[i].Prestations.Sum(p => p.Price));
            data.Estimates.Add(estimate);
            data.Queries[i] = data.Queries[i] with { Status = "Estimated" };
            return Results.Ok(estimate);
        }));

        api.MapGet("/resource-usage", (HttpContext context) =>
        {
            var caller = Caller(context)!;
            bool admin = caller.Roles.Contains("Admin");
            return new ResourceUsageResponse(admin, data.Usage.Where(u => admin || u.UserName == caller.UserName).ToList());
        });

        // Nominatim's reverse geocoding: the nearest place of the data file.
        app.MapGet("/reverse", (double lat, double lon) =>
            data.Places.MinBy(p => Math.Pow(p.Lat - lat, 2) + Math.Pow((p.Lon - lon) * Math.Cos(lat * Math.PI / 180), 2))
                is { } place ? Results.Ok(new { display_name = place.Name }) : Results.NotFound());

        return app;
    }

    static BillingQueryDto Apply(BillingQueryDto query, BillingCommandDto command, ActivityDto activity)
    {
        var prestations = activity.Prestations.Where(p => command.PrestationIds.Contains(p.Id)).ToList();
        return query with
        {
            EventDate = command.EventDate, Reason = command.Reason, Address = command.Address, Latitude = command.Latitude,
            Longitude = command.Longitude, Info = command.Info, Consent = command.Consent, Prestations = prestations,
            Description = string.Join(", ", prestations.Select(p => p.Name)), Provision = prestations.Sum(p => p.Price),
        };
    }

    static IEnumerable<string> Lines(BillingQueryDto q) =>
        new[]
        {
            $"Commande {q.Code}", $"Client : {q.ClientName}", $"Prestataire : {q.ProviderName}",
            $"Activite : {q.ActivityName}", $"Statut : {q.Status}",
            $"Date : {q.EventDate.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture)}",
            $"Motif : {q.Reason}", $"Adresse : {q.Address}", $"Informations : {q.Info}",
        }
        .Concat(q.Prestations.Select(p => $"- {p.Name} : {p.Price.ToString("F2", CultureInfo.InvariantCulture)} EUR"))
        .Append($"Provision : {q.Provision.ToString("F2", CultureInfo.InvariantCulture)} EUR");

    static string Tex(IEnumerable<string> lines) =>
        "\\documentclass{article}\n\\usepackage[utf8]{inputenc}\n\\begin{document}\n"
        + string.Join("\\\\\n", lines.Select(l => string.Concat(l.Select(c => "&%$#_{}".Contains(c) ? "\\" + c : c.ToString()))))
        + "\n\\end{document}\n";

    // A one-page PDF that writes the lines in Helvetica.
    static byte[] Pdf(IEnumerable<string> lines)
    {
        string text = "BT /F1 12 Tf 50 790 Td 16 TL "
            + string.Concat(lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") ' "))
            + "ET";
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    sealed record User(string Id, string UserName, string? FullName, string? Email, string? Calendar, string? Address,
        string? Bank, string Token, List<string> Roles);

    sealed record UserFile(long Id, string Owner, string FileName, string Content);

    sealed record Place(string Name, double Lat, double Lon);

    sealed record Data(List<User> Users, List<ActivityDto> Activities, List<BillingQueryDto> Queries,
        List<UserFile> Files, List<ResourceUsageSummary> Usage, List<Place> Places, List<EstimateDto> Estimates);
}
