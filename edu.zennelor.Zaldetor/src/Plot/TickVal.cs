/*
 * Plain holder of two public double fields and one public int field, with no behavior.
 */
namespace edu.zennelor.Zaldetor.Plot {
    public class TickVal {

        public double x0, dx;
        public int n;
    
    }
}
