using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    // The race job end to end on the example's scene: IRDSPlaceCars puts the cars on the grid, the camera starts the countdown,
    // the AI drives them round on the stand-in physics, the navigation counts the lap and IRDSStatistics ranks them.
    [Fact]
    public void ShortRaceEveryCarFinishesRankedByTotalTime()
    {
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 2, laps = 1, startCounterTime = 1 });
        IRDSCarControllerAI[] cars = statistics.GetAllDrivers();
        Assert.Equal(2, cars.Length);

        // The countdown is 1 s, so by 1.5 s it has ended and racing is allowed.
        Engine.Run(1.5f);
        Assert.True(IRDSStatistics.canRace);
        // The 90 s wait leaves room above the slowest total time the range check below accepts.
        Assert.True(Engine.RunUntil(() => Array.TrueForAll(cars, c => c.GetEndRace()), 90));
        // Refreshes the standings so the order and racePosition read below are those after the
        // last car finished.
        IRDSStatistics.ForceStandingsUpdate();

        IRDSCarControllerAI[] standings = statistics.GetAllDrivers();
        for (int i = 0; i < standings.Length; i++)
        {
            IRDSCarControllerAI car = standings[i];
            Assert.Equal(i + 1, car.racePosition);
            Assert.Equal(1, car.NavigateTWaypoints.Lap);
            // a lap of about 1 km from a standing start: between 60 and 150 km/h on average
            Assert.InRange(car.GetTotalTime(), ExampleTrack.LapLength / (150 / 3.6f), ExampleTrack.LapLength / (60 / 3.6f));
            // With a single lap, the fastest lap is the whole race.
            Assert.Equal(car.GetTotalTime(), car.GetFastestLapTime(), 3);
            if (i > 0)
                Assert.True(standings[i - 1].GetTotalTime() <= car.GetTotalTime());
        }
        Assert.Equal(0, Engine.exceptionCount);

        // three AI cars and three players on the shortcut track's grid of 4: the grid is filled, each car on a slot of its own
        statistics = RaceScene.Load(new RaceSettings { aiCars = 3, startCounterTime = 1, shortcut = true }, race => race.otherPlayers = new[]
        {
            new IRDSPlayerSettings { playerName = "Player 2", selectedCar = race.CarsForRace[0].name, controlAsigments = new IRDSControlAsigment() },
            new IRDSPlayerSettings { playerName = "Player 3", selectedCar = race.CarsForRace[0].name, controlAsigments = new IRDSControlAsigment() }
        });
        Engine.Run(0.5f);
        cars = statistics.GetAllDrivers();
        // More cars are asked for than the 4 slots, so only 4 are placed.
        Assert.Equal(4, cars.Length);
        Assert.Equal(4, cars.Select(c => c.myGridPosition).Distinct().Count());
        Assert.Equal(0, Engine.exceptionCount);
    }
}
