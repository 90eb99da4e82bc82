namespace BelleBex.CustomClasses
{
    //Libellé d'un contrôle (Code = nom du contrôle) dans les quatre langues
    public class CustomCaptions
    {
        public string Code { get; set; }
        public string Fr { get; set; }
        public string En { get; set; }
        public string Cs { get; set; }
        public string Es { get; set; }
    }
}
