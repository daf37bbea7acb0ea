// The start: builds the scene, then runs the commands typed on standard input (see README.md).
// The end of the input quits as the quit command does.
Scene.Build();
string line;
while ((line = System.Console.ReadLine() ?? "quit") != null && Scene.Run(line, System.Console.Out)) {
}
