/*
 * A retention time paired with a name, compared field by field and stored as a float followed by a
 * length-prefixed string. Read consumes the fields in the same order Write emits them.
 */
using System.IO;

namespace U2000.data
{
    public class ManuName
    {
        public float time = 0;
        public string name = "";

        public ManuName(float time, string name)
        {
            this.time = time;
            this.name = name;
        }

        public bool Identical(ManuName manuName)
        {
            if (time != manuName.time)
                return false;
            if (name != manuName.name)
                return false;
            return true;
        }

        public void Read(BinaryReader br)
        {
            time = br.ReadSingle();
            name = br.ReadString();
        }

        public void Write(BinaryWriter bw)
        {
            bw.Write(time);
            bw.Write(name);
        }
    }
}
