namespace Algorithm
{
    //the kind of point a level station ends on

    public enum LevelStationPtTypeInDegree
    {
        MiddlePoint = 2,//a benchmark between the two ends
        EndPoint = 3//the last point of the route
    }
}
