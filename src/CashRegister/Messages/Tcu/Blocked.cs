/*
 * Describes why the register is blocked. It reads a blocked element that can carry a single cause
 * element or a causes list. COM clients see the list through a count and an index getter, and the
 * count is zero when the list is absent.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [XmlType("blocked")]
    [ComVisible(true)]
    public class Blocked
    {
        /// <summary>
        /// XML serializálás miatt kell.
        /// </summary>
        [XmlElement("cause")]
        public string Cause { get; set; }

        [XmlArray("causes")]
        [XmlArrayItem("cause")]
        [ComVisible(false)]
        public List<BlockCause> BlockCauses { get; set; }

        [XmlIgnore]
        public int BlockCausesCount
        {
            get { return BlockCauses == null ? 0 : BlockCauses.Count; }
        }

        public BlockCause GetBlockCauseByIndex(int index)
        {
            return BlockCauses[index];
        }
    }
}
