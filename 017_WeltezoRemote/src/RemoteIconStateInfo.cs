/*
 * Holds a rendered icon graphic and its numeric console id, whose decimal text (42 gives "42")
 * serves as IconId.
 */
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Remote
{
    public class RemoteIconStateInfo : IconStateInfo
    {
        public AcwGraphic GraphicData { get; set; }

        public override string IconId
        {
            get
            {
                return this.TitanId.ToString();
            }
        }

        public int TitanId { get; set; }
    }
}
