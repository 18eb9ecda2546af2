/*
 * Parses the command line into RaceSettings, loads the race scene, then runs the race and prints
 * the standings and the race mode's result. Race subscribes printing handlers on every car and on
 * the statistics, then hands control to Engine.RunUntil until every car has ended or the time
 * budget runs out. The handlers share one positions dictionary, which the start handler seeds so
 * that only places gained after GO are printed. Race needs the statistics that RaceScene.Load
 * returns, so Load must come first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The start: loads the example's race scene and runs the engine loop until every car has finished or the time limit,
// printing what a player sees: the countdown, the laps, the places gained and the standings.
public static class Program
{
    const string Usage = "options: --ai N (AI cars, default 3)  --laps N (default 2)  --mode Circuit|Sprint|... (default Circuit)\n"
                       + "         --player (the first car is the player's)  --arcade (arcade physics)  --limit S (seconds of race time, default 60 + 60 per lap)\n"
                       + "         --cops N (AI cars that are cops)  --rolling (rolling start)  --open (open track: a sprint to its end)\n"
                       + "         --fuel KG (fuel in every car at the start, default 40: under 7.5-19 kg the AI stops in the pits)  --shortcut (the small track with a shortcut)";

    public static int Main(string[] args)
    {
        RaceSettings settings = new RaceSettings();
        float limit = 0;
        // An unknown option, a missing value (args[++i] past the end) or an unparsable number or
        // mode all throw into the catch, which prints Usage and exits with 1.
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // --ai and --laps are raised to at least 1; --cops is taken as given.
                    case "--ai": settings.aiCars = Math.Max(1, int.Parse(args[++i])); break;
                    case "--laps": settings.laps = Math.Max(1, int.Parse(args[++i])); break;
                    // The true argument makes the mode match case-insensitively, so "sprint"
                    // parses as Sprint.
                    case "--mode": settings.raceMode = (IRDSManager.RaceModes)Enum.Parse(typeof(IRDSManager.RaceModes), args[++i], true); break;
                    case "--player": settings.player = true; break;
                    case "--arcade": settings.arcade = true; break;
                    case "--cops": settings.cops = int.Parse(args[++i]); break;
                    case "--rolling": settings.rollingStart = true; break;
                    case "--open": settings.openTrack = true; break;
                    // InvariantCulture makes "90.5" parse with a dot whatever the machine's
                    // locale.
                    case "--limit": limit = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "--fuel": settings.fuel = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "--shortcut": settings.shortcut = true; break;
                    default: throw new ArgumentException(args[i]);
                }
            }
        }
        catch (Exception)
        {
            Console.WriteLine(Usage);
            return 1;
        }
        // No --limit, or a limit of zero or less, gives 60 s plus 60 s per lap: 2 laps make 180 s.
        if (limit <= 0)
            limit = 60 + 60 * settings.laps;

        Console.WriteLine("IRDS example race: " + settings.aiCars + " AI car(s)" + (settings.player ? " and the player" : "") + ", " + settings.laps + " lap(s), "
            + settings.raceMode + ", " + (settings.arcade ? "arcade" : "full") + " physics, track " + (settings.shortcut ? ExampleTrack.Length(ShortcutTrack.Pieces).ToString("0") + " m with a shortcut" : ExampleTrack.LapLength.ToString("0") + " m")
            + (settings.fuel > 0 ? ", " + settings.fuel + " kg of fuel" : "") + "; time limit " + limit + " s");
        IRDSStatistics statistics = RaceScene.Load(settings);
        if (settings.player)
            Input.SetKey(KeyCode.UpArrow, true);                          // the player holds the throttle key
        bool finished = Race(statistics, limit, Console.Out);
        Console.WriteLine(finished ? "Every car has finished." : "Time limit reached (" + limit + " s).");
        PrintStandings(statistics, Console.Out);
        RaceModeWatch.PrintResult(statistics, Console.Out);
        return 0;
    }

    // Runs the loaded race until every car has finished or limit seconds of race time have passed, printing the countdown,
    // the laps completed and the places gained; true when every car finished.
    public static bool Race(IRDSStatistics statistics, float limit, System.IO.TextWriter output)
    {
        IRDSCarControllerAI[] cars = statistics.GetAllDrivers();
        Dictionary<IRDSCarControllerAI, int> positions = new Dictionary<IRDSCarControllerAI, int>();
        output.WriteLine("Grid: " + cars.Length + " cars");
        new GameObject("RaceModeWatch").AddComponent<RaceModeWatch>().output = output;   // what the race mode does
        // Sorting by grid position makes the grid list print in slot order, slot 1 first.
        Array.Sort(cars, (a, b) => a.myGridPosition.CompareTo(b.myGridPosition));
        foreach (IRDSCarControllerAI car in cars)
        {
            IRDSCarControllerAI c = car;
            IRDSNavigateTWaypoints nav = c.NavigateTWaypoints;
            output.WriteLine("  slot " + (c.myGridPosition + 1) + "  #" + c.carNumber + " " + c.GetDriverName() + (c.IsPlayer ? " (player)" : ""));
            // The handler prints lap - 1, so it treats the value it receives as the lap just
            // begun.
            nav.OnLapCompletedValue += lap => output.WriteLine(Clock() + "  " + c.GetDriverName() + " completes lap " + (lap - 1) + " in " + Extensions.TimeFormat(c.EllapsedTime));
            // RaceEnd returns null unless the car ran out of checkpoint time or dropped out of a
            // last man standing; on null, ?? falls back to the ordinary finish text.
            nav.OnRaceEnded += () => output.WriteLine(Clock() + "  " + c.GetDriverName() + (RaceModeWatch.RaceEnd(c) ?? " completes lap " + nav.Lap + " in " + Extensions.TimeFormat(c.EllapsedTime) + " and finishes") + ", P" + c.racePosition);
            // A true argument means the car enters the pit lane; on leaving, the fuel tank body's
            // mass gives the kg of fuel it carries after the stop.
            nav.OnOverrideMaxSpeed += pitLane => output.WriteLine(Clock() + "  " + c.GetDriverName() + (pitLane ? " enters the pit lane" : " leaves the pit lane, " + c.GetComponent<IRDSDrivetrain>().fuelTankBody.mass.ToString("0") + " kg of fuel"));
            c.OnPositionChanged += () =>
            {
                int old;
                // A lower number is a better place, so only gains are printed, only once the race
                // runs, only when an earlier place is known and only while the car has not ended.
                // The place is stored every time, so the next change is compared with the latest
                // one.
                if (IRDSStatistics.canRace && positions.TryGetValue(c, out old) && c.racePosition < old && !c.GetEndRace())
                    output.WriteLine(Clock() + "  " + c.GetDriverName() + " P" + old + " -> P" + c.racePosition);
                positions[c] = c.racePosition;
            };
        }
        // A count of 0 prints nothing here; onRaceStart prints GO instead.
        statistics.onInitialCounting += count => { if (count > 0) output.WriteLine("  countdown " + count); };
        statistics.onRaceStart += () =>
        {
            output.WriteLine(Clock() + "  GO!");
            // Seeding every car's place at the start gives the first change after GO a place to
            // compare with.
            foreach (IRDSCarControllerAI car in cars)
                positions[car] = car.racePosition;
        };
        // The budget adds the countdown and one second, so limit counts race time from the start.
        // canRace in the condition keeps cars that have not started yet from counting as ended.
        return Engine.RunUntil(() => IRDSStatistics.canRace && Array.TrueForAll(cars, c => c.GetEndRace()), limit + statistics.startCounterTime + 1);
    }

    public static void PrintStandings(IRDSStatistics statistics, System.IO.TextWriter output)
    {
        IRDSStatistics.ForceStandingsUpdate();
        output.WriteLine("Pos  Driver          Car  Laps  Total         Fastest lap   (times mm:ss:ff)");
        foreach (IRDSCarControllerAI car in statistics.GetAllDrivers())
        {
            // A car that has ended counts Lap laps; one still running is on Lap, so it has
            // completed Lap - 1, e.g. 2 while on lap 3.
            int laps = car.GetEndRace() ? car.NavigateTWaypoints.Lap : car.NavigateTWaypoints.Lap - 1;
            // A total is shown only for a car that has ended with a positive total time.
            string total = car.GetEndRace() && car.GetTotalTime() > 0 ? Extensions.TimeFormat(car.GetTotalTime()) : "not finished";   // capture the flag ends the others' race
            string fastest = car.GetFastestLapTime() > 0 ? Extensions.TimeFormat(car.GetFastestLapTime()) : "-";
            output.WriteLine(string.Format("{0,3}  {1,-14}  {2,3}  {3,4}  {4,-12}  {5}", car.racePosition, car.GetDriverName(), "#" + car.carNumber, laps, total, fastest));
        }
    }

    // Race time as the HUD shows it (mm:ss:ff), from the start.
    static string Clock()
    {
        return Extensions.TimeFormat(Time.time - IRDSStatistics.raceStartTime);
    }
}
