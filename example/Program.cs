// Ejemplo: llama una vez a EnviarMail con sus nueve argumentos, en su orden, e imprime lo que devuelve.
// Uso: From To Subject Body stmpClient PassWord Host Ficheros importante(true|false)
Console.WriteLine(EnviarMails.EnviarMails.EnviarMail(args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7], bool.Parse(args[8])));
