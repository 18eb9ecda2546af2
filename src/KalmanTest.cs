public class KalmanTest
{
    public class Kalman
    {
    }
}
