namespace BelleBex.CustomClasses
{
    //Ratios d'un examen (type du champ CurrentRatio de ucDraw, qui ne s'en sert pas)
    public class EX_RATIOS
    {
    }
}
