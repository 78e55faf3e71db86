namespace TheBridge.Rendering
{
    /// <summary>
    /// Grid rectangles for BoxStatic: box{W}by{H} in grid cells, "p5" meaning one half.
    /// </summary>
    internal enum BoxType
    {
        box15by1,
        box15by15,
        box1by1,
        box1by2,
        box1by3,
        box1byp3,
        box1byp5,
        box2by1,
        box2byp5,
        box3by1,
        box3by3,
        box3by6,
        box3byp5,
        box6by1,
        box6by3,
        box6by6,
        boxp5by1,
        boxp5by3,
        boxp5byp5
    }
}
