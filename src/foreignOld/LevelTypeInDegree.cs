namespace Algorithm
{
    //level instrument types that read digitally

    public enum LevelTypeInDegree
    {
        DigitalElectronic = 2,
        DigitalOpticalMechanical = 4
    }
}
