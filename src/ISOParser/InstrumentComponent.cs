/*
 * Instrument component node adding nothing beyond NodeElement and its parser.
 */
namespace ISOParser
{
    public class InstrumentComponent : NodeElement
    {
        public InstrumentComponent(Parser parser) : base(parser)
        {
        }
    }
}
