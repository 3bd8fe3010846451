// The example host's start: plays the game's scene from commands typed or piped in, one a line, or
// with the argument "accordion [Instant|Tween] [SECONDS]" shows the Accordion component instead.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;

if (args.FirstOrDefault() == "accordion")
{
    Accordion accordion = new GameObject("Accordion").AddComponent<Accordion>();
    if (args.Length > 1) accordion.transition = Enum.Parse<Accordion.Transition>(args[1], true);
    if (args.Length > 2) accordion.transitionDuration = float.Parse(args[2], CultureInfo.InvariantCulture);
    Console.WriteLine("components: " + string.Join(", ", accordion.GetComponentsInChildren<Component>().Select(c => c.GetType().Name)));
    Console.WriteLine($"transition: {accordion.transition}, duration: {accordion.transitionDuration}");
    return;
}
// Played as the editor's play mode does, so the editor keys work.
Application.isEditor = true;
Scene scene = new Scene(File.ReadAllText(args.FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "toys.json")));
while (scene.Do(Console.ReadLine() ?? "quit")) { }
