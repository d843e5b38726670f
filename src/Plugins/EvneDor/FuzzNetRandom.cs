/*
 * Produces a repeatable stream of 32-bit ints from four state words mixed by shifts and XORs, so
 * equal seeds always give equal streams. ReSeed takes either 32 hex characters, read as four
 * 8-digit groups, or four ints. ExportSeedHash writes the current state back in the same hex form,
 * so reseeding with its output resumes the stream where it stood.
 */
using System.Text;

namespace EvneDor
{
	public class FuzzNetRandom
	{
		
		private int x = 123456789;
		private int y = 362436069; 
		private int z = 521288629;
		private int w = 88675123;
		private int t;

		public void ReSeed(string hexhash)
		{
			if(hexhash.Length != 32)
			{
				throw new SeedNotAcceptableException("Seed hash must be 32 hex characters exactly");
			}
			
			int[] sh = new int[4];
			
			for(int i = 0; i < sh.Length; ++i)
			{
				// Base-16 parsing reads eight digits as two's complement. "0000000f" gives 15 and
				// "ffffffff" gives -1, and ExportSeedHash writes both back unchanged.
				sh[i] = System.Convert.ToInt32(hexhash.Substring(i * 8, 8), 16);
			}
			
			ReSeed(sh);
		}
		
		public void ReSeed(int[] hash)
		{
			if(hash.Length != 4)
			{
				throw new SeedNotAcceptableException("Seed hash must be 4 ints exactly");
			}
			
			if(hash[0] == 0 && hash[1] == 0 && hash[2] == 0 && hash[3] == 0)
			{
				throw new SeedNotAcceptableException("Seed hash must be non zero");
			}
			
			this.x = hash[0];
			this.y = hash[1];
			this.z = hash[2];
			this.w = hash[3];
			this.t = 0;
		}
		
		
		public int Next()
		{
			t = x ^ (x << 11);
			x = y; y = z; z = w;
			return w = w ^ (w >> 19) ^ (t ^ (t >> 8)); 
		}
		
		
		public byte[] NextAsBytes()
		{
			byte[] b = new byte[4];		
			
			int i = Next();
			
			// Most significant byte first: 0x01020304 gives bytes 01 02 03 04.
			b[0] = (byte) ((i >> 24) & 0xff);
			b[1] = (byte) ((i >> 16) & 0xff);
			b[2] = (byte) ((i >> 8) & 0xff);
			b[3] = (byte) (i & 0xff);
			
			return b;
		}

		
		public string ExportSeedHash()
		{
			System.Text.StringBuilder seedHash = new System.Text.StringBuilder();
			
			seedHash.Append(System.Convert.ToString(x, 16).PadLeft(8, '0'));
			seedHash.Append(System.Convert.ToString(y, 16).PadLeft(8, '0'));
			seedHash.Append(System.Convert.ToString(z, 16).PadLeft(8, '0'));
			seedHash.Append(System.Convert.ToString(w, 16).PadLeft(8, '0'));
			
			return seedHash.ToString();
		}

        public class SeedNotAcceptableException : System.Exception
        {
            protected string _Message;
            public override string Message
            { get { return this._Message; } }

            public SeedNotAcceptableException(string message) { this._Message = message; }
        }
	}
}
