// Stands in for the file-task conversion API (TaskApiBasePath and FilesApiBasePath of the AppSettings
// section): presigned upload URL, the PUT of the file, task creation, task status (finished at once,
// or after as many 504 answers as GatewayTimeouts says) and the download of the output.
using System.Text.Json.Nodes;

namespace Obvabex.Servers;

internal static class FileTaskEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/files/v1/r2/upload-url/{name}", (string name, HttpRequest request) =>
            Results.Json(new { url = $"{request.Scheme}://{request.Host}/files/v1/r2/upload/{Uri.EscapeDataString(name)}" }));

        app.MapPut("/files/v1/r2/upload/{name}", async (string name, HttpRequest request, ServerState state) =>
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            state.Files[name] = buffer.ToArray();
            return Results.Ok();
        });

        app.MapGet("/files/v1/r2/files/{token}", (string token, ServerState state) =>
            state.Files.TryGetValue(token, out var bytes) ? Results.File(bytes, "application/pdf") : Results.NotFound());

        // The body is JSON sent as text/plain: {"type","id","inputs":[token]}.
        app.MapPost("/tasks/v1/tasks/external", async (HttpRequest request, ServerState state) =>
        {
            using var reader = new StreamReader(request.Body);
            var body = JsonNode.Parse(await reader.ReadToEndAsync());
            var id = (string)body?["id"];
            if (id == null)
                return Results.Json(new { success = false, data = new { error = "invalid_request" } }, statusCode: 400);
            var task = new FileTaskState { Id = id, TimeoutsLeft = state.GatewayTimeouts };
            var input = (string)body["inputs"]?[0];
            try
            {
                var output = Guid.NewGuid() + ".pdf";
                state.Files[output] = OfficeToPdf.Convert((string)body["type"], state.Files[input]);
                task.OutputFiles.Add(output);
                task.Success = true;
            }
            catch (Exception)
            {
                // A missing upload or a file the converter cannot read makes a failed task.
            }
            state.Tasks[id] = task;
            return Results.Json(new { success = true, data = new { task_id = id } });
        });

        app.MapGet("/tasks/v1/tasks/{id}", (string id, ServerState state) =>
        {
            if (!state.Tasks.TryGetValue(id, out var task))
                return Results.Json(new { success = false, data = new { error = "not_found" } }, statusCode: 404);
            if (task.TimeoutsLeft > 0)
            {
                task.TimeoutsLeft--;
                return Results.StatusCode(504);
            }
            return Results.Json(new
            {
                success = true,
                data = new { result = new { task_id = task.Id, output_files = task.OutputFiles, success = task.Success } }
            });
        });
    }
}
