using System;
using UnityEngine;

// Inicia o gêmeo digital: monta a cena e roda o loop de frames até Ctrl+C.
// Uso: dotnet run --project example [-- --device ENDEREÇO]
int device = Array.IndexOf(args, "--device");
new Scene(8088, device >= 0 && device + 1 < args.Length ? args[device + 1] : null);
Engine.Run();
