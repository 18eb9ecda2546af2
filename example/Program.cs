using System;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine("IRDS example: the race scene is not built yet.");
    }
}
