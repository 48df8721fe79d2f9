/*
 * Tests the current local time against a given moment, for showing something only until or only
 * from that moment. The extension overloads combine with a previous test by short-circuit AND, so
 * FrånOchMed(a).FramTill(b) is true only between a and b. Invalid date parts make the DateTime
 * constructor throw.
 */
using System;

namespace Draravo.Helpers
{
    public static class SkaVisas
    {
        public static bool FramTill(this bool förraTestet, int år, int månad = 1, int dag = 1, int timme = 0, int minut = 0)
        {
            // When förraTestet is false, the DateTime is never built, so even invalid date
            // arguments do not throw.
            return förraTestet && FramTill(år, månad, dag, timme, minut);
        }

        public static bool FramTill(int år, int månad = 1, int dag = 1, int timme = 0, int minut = 0)
        {
            DateTime sistaGiltigaTidpunkt = new DateTime(år, månad, dag, timme, minut, 0);
            // Strict comparison: at exactly the given minute, this already returns false.
            return DateTime.Now < sistaGiltigaTidpunkt;
        }

        public static bool FrånOchMed(this bool förraTestet, int år, int månad = 1, int dag = 1, int timme = 0, int minut = 0)
        {
            return förraTestet && FrånOchMed(år, månad, dag, timme, minut);
        }

        public static bool FrånOchMed(int år, int månad = 1, int dag = 1, int timme = 0, int minut = 0)
        {
            DateTime sistaGiltigaTidpunkt = new DateTime(år, månad, dag, timme, minut, 0);
            // Inclusive: at exactly the given moment, this returns true, the complement of
            // FramTill with the same arguments.
            return DateTime.Now >= sistaGiltigaTidpunkt;
        }
    }
}
