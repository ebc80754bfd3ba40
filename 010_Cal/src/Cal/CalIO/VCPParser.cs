using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Holds the control list a monitor reports, parsed into a tree, with hex control codes turned
    /// into decimal names.
    /// </summary>
    public class VCP_Props
    {
        /// <summary>
        /// Parsed String that was passed in
        /// </summary>
        List<VCP_Struct> RawParsed { get; set; }

        /// <summary>
        /// VCP node which contains the useful information
        /// </summary>
        List<VCP_Struct> VCP { get; set; }

        /// <summary>
        /// Contains the entries that were in the VCP section of the top level CAP String
        /// </summary>
        public List<VCP_Struct> HexDecoded { get; private set; }

        /// <summary>
        /// We pass in the payload (tested for null)
        /// Parse a string into a VCP_Struct Tree
        /// If no VCP property is found everything is set to an empty set ready to be queried for an emptyset
        /// We also do the Hex decoding in the PAYLOAD CAP string constructor as that lets the user fetch
        /// Properties and values without having to know in advance if the string is hex based or not 
        /// (that part has to be dealt with in the VCP_Parser as it conditions conversion based on Display)
        /// </summary>
        /// <param name="propertyString"></param>
        public VCP_Props(string propertyString)
        {
            RawParsed = new List<VCP_Struct>(); // not replaced
            if (!string.IsNullOrWhiteSpace(propertyString))
            {
                VCP_Parser.ProcessString(propertyString, RawParsed);
                // When no VCP node is found an empty list is used, so later steps and queries
                // never see null.
                VCP = VCP_Parser.FindVCP_Node(RawParsed)?.Properties ?? new List<VCP_Struct>();
                // Must run before hex decoding so entries inside page nodes are decoded alongside
                // the rest.
                VCP = CombinePages(VCP);
                HexDecoded = VCP_Parser.HexDecodeVCP(VCP);
            }
            else
            {
                // just set to an empty list so the queries all work even though they always return null
                VCP = new List<VCP_Struct>();
                HexDecoded = new List<VCP_Struct>();
            }
                

            if (RawParsed == null)
            {
                throw new NullReferenceException("RawParsed list is null");
            }

            if (VCP == null)
            {
                throw new NullReferenceException("VCP list is null");
            }

            if (HexDecoded == null)
            {
                throw new NullReferenceException("HexDecoded is null");
            }
        }

        /// <summary>
        /// Does wxact comparison with the name field
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool ContainsCap(int code)
        {
            // Names that do not parse as a decimal int are skipped rather than failing the search.
            foreach (var element in HexDecoded)
            {
                int eleVal;
                if (int.TryParse(element.Name, out eleVal))
                {
                    if (eleVal == code)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens one level: the children of any node whose name contains "page" (case-sensitive)
        /// replace that node.
        /// </summary>
        private List<VCP_Struct> CombinePages(List<VCP_Struct> VCP)
        {
            List<VCP_Struct> newVCP = new List<VCP_Struct>();

            foreach (var item in VCP)
            {
                if (item.Name.Contains("page"))
                {
                    newVCP.AddRange(item.Properties);
                }
                else
                {
                    newVCP.Add(item);
                }
            }
            return newVCP;
        }

    }// CAP String





    /// <summary>
    /// The parser creates a struct for each data item which contains a property name
    /// and a collection of values
    /// Top level propnames typically map to VCP with a list (possibly empty) of values 
    /// </summary>
    public class VCP_Struct
    {
        public string Name { get; set; }
        public List<VCP_Struct> Properties { get; set; }
    }


    /// <summary>
    /// Parser of OpenauthListCaps()
    /// </summary>
    public static class VCP_Parser
    {

        /// <summary>
        /// Parser of String maybe input payload from DDC
        /// 
        /// 
        /// Note this parser is not trying to be robust. It can get confused by unbalanced parentheses but I doubt that ever happens from DDC. More attention would
        /// have to be paid to error checking if we were dealing with data
        /// 
        /// </summary>
        /// <param name="stringToChew">String to Parse</param>
        /// <param name="properties">Properties list that will be added to as we go recursively</param>
        /// <returns></returns>
        public static bool ProcessString(string stringToChew, List<VCP_Struct> properties)
        {

            // Adds nothing for null or empty input. This also ends the recursion on empty
            // parenthesised groups.
            if (String.IsNullOrEmpty(stringToChew)) return false;

            List<char> CharacterListForName = new List<char>(); // charaters read for property name
            List<char> CharacterListForProps = new List<char>(); // chars read for recursive properties

            List<VCP_Struct> localProperies;

            char[] allChars = stringToChew.ToCharArray();

            // Depth 0 characters build the name. Anything deeper is kept raw and parsed again
            // recursively.
            int parenDepth = 0;
            bool foundEndOfToken = false;

            for (int i = 0; i < allChars.Length; i++)
            {
                char nextChar = allChars[i];
                foundEndOfToken = false;
                switch (nextChar)
                {
                    case '(':
                        // The outermost opening bracket is dropped; nested ones are kept for the
                        // recursive pass.
                        if (parenDepth > 0)
                            CharacterListForProps.Add(nextChar);

                        parenDepth++;
                        break;
                    case ')':
                        // if parenDepth == 0 bad format IGNORE 
                        if (parenDepth > 0)
                        {

                            parenDepth--;

                            if (parenDepth == 0)
                                foundEndOfToken = true;
                            else
                                CharacterListForProps.Add(nextChar);

                            // Skips one space after a closing bracket so "a(b) c" does not produce
                            // an empty token between them.
                            if (allChars.Length > i + 1)
                            {
                                if (allChars[i + 1] == ' ')
                                    i++;// progress to next character which must be a space
                            }
                        }
                        break;
                    case ' ':
                        // At depth 0 a space ends the token, so consecutive spaces add entries
                        // with empty names.
                        if (parenDepth == 0)
                            foundEndOfToken = true;
                        else
                            CharacterListForProps.Add(nextChar);

                        break;
                    default:
                        // normal character
                        if (parenDepth == 0)
                        {
                            CharacterListForName.Add(nextChar);
                        }
                        else
                            CharacterListForProps.Add(nextChar);

                        break;
                }

                if (foundEndOfToken)
                {
                    // set up a subRecursion for whatever exists in CharacterListProps
                    localProperies = new List<VCP_Struct>();

                    ProcessString(new string(CharacterListForProps.ToArray()), localProperies);

                    properties.Add(new VCP_Struct
                    {
                        Name = new string(CharacterListForName.ToArray()),
                        Properties = localProperies
                    });

                    CharacterListForName.Clear();
                    CharacterListForProps.Clear();
                }
            }

            // Last chance to grab anything before the end of the string
            if (CharacterListForName.Count > 0 || CharacterListForProps.Count > 0)
            {
                localProperies = new List<VCP_Struct>();

                ProcessString(new string(CharacterListForProps.ToArray()), localProperies);

                properties.Add(new VCP_Struct
                {
                    Name = new string(CharacterListForName.ToArray()),
                    Properties = localProperies
                });

                CharacterListForName.Clear();
                CharacterListForProps.Clear();
            }

            return true;
        }// ProcessString

        /// <summary>
        /// Recursively find anywhere (hopefully at the top level only) a Node matching VCP (ignoring case)
        /// </summary>
        /// <param name="rawList"></param>
        /// <returns></returns>
        public static VCP_Struct FindVCP_Node(List<VCP_Struct> rawList)
        {
            if (rawList == null) return null;

            // The match ignores case. A node with a null name would throw here.
            VCP_Struct vcp = rawList.FirstOrDefault(VCP_Struct => VCP_Struct.Name.ToUpper() == "VCP");
            if (vcp != null) return vcp ;

            foreach (VCP_Struct node in rawList)
            {
                // Depth first: the first VCP found in any child is returned, searching in list
                // order.
                vcp = FindVCP_Node(node.Properties);
                if (vcp != null) return vcp ;
            }

            return null;
        }

        /// <summary>
        /// Recurs and converts any property names that decode as Hex to decimal
        /// Expect the input list to already be checked for null.
        /// </summary>
        /// <param name="vcpList">pre-conditoned list</param>
        /// <returns>Hex decoded version of that list</returns>
        public static List<VCP_Struct> HexDecodeVCP(List<VCP_Struct> vcpList)
        {
            List<VCP_Struct> localList = new List<VCP_Struct>();

            foreach (var node in vcpList)
            {
                int hexValue;
                if (TryHexDecode(node.Name, out hexValue))
                {
                    VCP_Struct localStruct = new VCP_Struct();
                    localStruct.Name = $"{hexValue}"; // to string with just the int
                    localStruct.Properties = HexDecodeVCP(node.Properties);
                    localList.Add(localStruct);
                }
                else if (vcpList.Count == 1 )
                {
                    var innerSet = vcpList[0].Properties;
                    if (innerSet != null)
                    {
                        localList = HexDecodeVCP(vcpList[0].Properties);
                        return localList;
                    }
                }
            }

            return localList;
        }

        /// <summary>
        /// local utillity to hex decode a string if possible
        /// </summary>
        /// <param name="hex"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        static private bool TryHexDecode(string hex, out int result)
        {
            result = 0;
            try
            {
                int numChars = hex.Length;
                // Works in two-character pairs, so "1" or any odd length throws on Substring and
                // counts as not hex. An empty name decodes to 0.
                byte[] bytes = new byte[numChars / 2];
                for (int i = 0; i < numChars; i += 2)
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

                // pack it back into an int
                foreach (byte b in bytes)
                {
                    // Big-endian packing, so "0102" gives 258. Names longer than eight hex digits
                    // overflow the int.
                    result = (result << 8) + b;
                }
                return true;

            }
            catch
            {
                return false;
            }

        }

    } // ListCapParser
}
