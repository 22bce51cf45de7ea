// Stand-in for the vendor's licence server, which can't be had here.
// It decides no licence: every activation is refused.
var app = WebApplication.Create(args);

app.MapPost("/Licences/Activate", () => Results.Text("Activation refused: this is the licence server stand-in.", statusCode: 403));

app.Run();
