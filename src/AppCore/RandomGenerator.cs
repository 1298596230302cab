/*
 * Pseudo-random generator whose five state words hold four past outputs and a carry, all advanced
 * by Get; the other methods scale or reduce its 32-bit output.
 */
namespace AppCore
{
    public class RandomGenerator {
        long[] state = new long[5];

        public RandomGenerator() {
            Seed(0);
        }

        public RandomGenerator(int seed) {
            Seed(seed);
        }

        public uint Get() {
            // The high 32 bits of g become the next carry and the low 32 bits the new output,
            // while older outputs shift down one slot.
            long g = 2111111111L * state[3] + 1492L * state[2] + 1776L * state[1] + 5115L * state[0] + state[4];
            state[4] = (g >> 32) & 4294967295L;
            state[3] = state[2];
            state[2] = state[1];
            state[1] = state[0];
            state[0] = g & 4294967295L;
            return (uint)state[0];
        }

        public double NextDouble() {
            // Dividing by 2^32-1 gives a result in [0,1], both ends included.
            return Get() / 4.294967295e9;
        }

        public float NextFloat() {
            return Get() / 4.2949673e9f;
        }

        public int NextInt(int max) {
            return (int)(Get() % (uint)max);
        }

        public int NextIntInRange(int min, int max) {
            int i = max != min ? NextInt(max - min) : 0;
            return i + min;
        }

        void Seed(int seed) {
            uint h = (uint)seed;
            for (int i = 0; i < 5; i++) {
                h = h * 29943829u - 1u;
                state[i] = h;
            }
            for (int i = 0; i < 19; i++) {
                Get();
            }
        }
    }
}
