/*
 * Builds a snapshot of the current machine (computer, user and domain names, system directory,
 * processor count, logical drives, optionally the OS version) and turns it into a short
 * fixed-recipe string. GetMachineSignatureHash calls Capture with the OS left out and hands the
 * snapshot to Serialize, which writes it as UTF-8 Base64 text of a BinaryFormatter payload. The
 * text is hashed with MD5 and then scrambled by steps whose seeds are all fixed, so equal input
 * always yields the same output. Deserialize reads back what Serialize writes, and Equals compares
 * two snapshots property by property through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace RagePluginHookLauncher
{
    /// <summary>
    /// Represents a machine signature.
    /// </summary>
    [Serializable]
    internal sealed class MachineSignature
        : IEquatable<MachineSignature>
    {
        #region Fields

        /// <summary>
        /// The user domain name.
        /// </summary>
        private string userDomainName;

        /// <summary>
        /// The computer name.
        /// </summary>
        private string computerName;

        /// <summary>
        /// The user name.
        /// </summary>
        private string userName;

        /// <summary>
        /// The operating system.
        /// </summary>
        private OperatingSystem operatingSystem;

        /// <summary>
        /// A value indicating whether the operating
        /// system is 64-bit.
        /// </summary>
        private bool is64BitOperatingSystem;

        /// <summary>
        /// The system directory.
        /// </summary>
        private string systemDirectory;

        /// <summary>
        /// The processor count.
        /// </summary>
        private int processorCount;

        /// <summary>
        /// The logical drive names.
        /// </summary>
        private string[] logicalDriveNames;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MachineSignature"/> class.
        /// </summary>
        private MachineSignature()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the user domain name.
        /// </summary>
        public string UserDomainName
        {
            // Equals finds these properties by reflection, so any property added to this class is
            // compared automatically; its type must be OperatingSystem, an array, or a type whose
            // Equals compares by value.
            get { return userDomainName; }
            private set { userDomainName = value; }
        }

        /// <summary>
        /// Gets the computer name.
        /// </summary>
        internal string ComputerName
        {
            get { return computerName; }
            private set { computerName = value; }
        }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        internal string UserName
        {
            get { return userName; }
            private set { userName = value; }
        }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        internal OperatingSystem OsVersion
        {
            get { return operatingSystem; }
            private set { operatingSystem = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the operating
        /// system is 64-bit.
        /// </summary>
        internal bool Is64BitOperatingSystem
        {
            get { return is64BitOperatingSystem; }
            private set { is64BitOperatingSystem = value; }
        }

        /// <summary>
        /// Gets the system directory.
        /// </summary>
        internal string SystemDirectory
        {
            get { return systemDirectory; }
            private set { systemDirectory = value; }
        }

        /// <summary>
        /// Gets the processor count.
        /// </summary>
        internal int ProcessorCount
        {
            get { return processorCount; }
            private set { processorCount = value; }
        }

        /// <summary>
        /// Gets the logical drive names.
        /// </summary>
        internal string[] LogicalDrives
        {
            // Returns the stored array itself, so changing its elements changes this signature and
            // later Equals results.
            get { return logicalDriveNames; }
            private set { logicalDriveNames = value; }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Indicates whether two <see cref="MachineSignature"/> instances are equal.
        /// </summary>
        /// <param name="left">
        /// The first <see cref="MachineSignature"/> object to test for equality.
        /// </param>
        /// <param name="right">
        /// The second <see cref="MachineSignature"/> object to test for equality.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreEqual(MachineSignature left, MachineSignature right)
        {
            // Delegates to the instance Equals(MachineSignature), which compares property values
            // rather than references.
            return left.Equals(right);
        }

        /// <summary>
        /// Indicates whether two <see cref="MachineSignature"/> instances are not equal.
        /// </summary>
        /// <param name="left">
        /// The first <see cref="MachineSignature"/> object to test for inequality.
        /// </param>
        /// <param name="right">
        /// The second <see cref="MachineSignature"/> object to test for inequality.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified objects are not equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreNotEqual(MachineSignature left, MachineSignature right)
        {
            // Defined as the exact negation of AreEqual, so the two always disagree.
            return !AreEqual(left, right);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether the current
        /// <see cref="MachineSignature"/> is equal to another object.
        /// </summary>
        /// <param name="obj">
        /// An object to compare with this object.
        /// </param>
        /// <returns>
        /// <c>true</c> if the current <see cref="MachineSignature"/> is equal to the
        /// other parameter; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or non-MachineSignature argument fails the type test and gives false without
            // reaching the typed overload.
            return obj is MachineSignature && this.Equals((MachineSignature)obj);
        }

        /// <summary>
        /// Indicates whether the current
        /// <see cref="MachineSignature"/> is equal to another
        /// <see cref="MachineSignature"/>.
        /// </summary>
        /// <param name="other">
        /// An <see cref="MachineSignature"/> to compare with this
        /// <see cref="MachineSignature"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the current <see cref="MachineSignature"/> is equal to the
        /// other parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MachineSignature other)
        {
            // DeclaredOnly plus Instance, public and non-public, picks up exactly the eight
            // properties declared in this class, including the internal ones.
            System.Reflection.PropertyInfo[] properties = typeof(MachineSignature)
                .GetProperties(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.DeclaredOnly);
            for (int i = 0; i < properties.Length; i++)
            {
                System.Reflection.PropertyInfo property = properties[i];

                object selfValue = property.GetValue(this);
                object otherValue = property.GetValue(other);

                // OperatingSystem values are compared by their ToString text, so two separately
                // captured instances with the same platform, version and service pack count as
                // equal.
                if (property.PropertyType == typeof(OperatingSystem))
                {
                    if (selfValue.ToString() != otherValue.ToString())
                    {
                        return false;
                    }
                }
                else if (property.PropertyType.IsArray)
                {
                    // Arrays are compared element by element, in order: the same drives listed in
                    // a different order make the signatures unequal.
                    System.Array selfArray = (System.Array)selfValue;
                    System.Array otherArray = (System.Array)otherValue;

                    if (selfArray.Length != otherArray.Length)
                    {
                        return false;
                    }

                    for (int index = 0; index < selfArray.Length; index++)
                    {
                        object selfItem = selfArray.GetValue(index);
                        object otherItem = otherArray.GetValue(index);

                        // Drive names are strings, so this is an ordinal string comparison.
                        if (!selfItem.Equals(otherItem))
                        {
                            return false;
                        }
                    }
                }
                else if (!selfValue.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the machine signature hash.
        /// </summary>
        /// <returns>
        /// The machine signature hash.
        /// </returns>
        internal static string GetMachineSignatureHash()
        {
            // Only two callers get a real machine hash: an assembly whose simple name matches the
            // string from Module.dp, or this assembly itself (matched on its full name).
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            bool calledByEntryPoint =
                callingAssembly.GetName().Name == Module.dp<string>(2573886041u);
            bool calledByExecutingAssembly =
                callingAssembly.GetName().FullName == Assembly.GetExecutingAssembly().GetName().FullName;

            byte[] bytes = null;

            if (calledByEntryPoint || calledByExecutingAssembly)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The OS version is left out of the hash input, so the same machine keeps its
                    // hash when only the OS version changes.
                    Serialize(Capture(true), stream);

                    bytes = stream.ToArray();
                }
            }
            else
            {
                // Any other caller gets the hash of the current tick count text, which does not
                // depend on the machine and differs between calls made at different milliseconds.
                Encoding encoding = Encoding.UTF8;
                int tickCount = Environment.TickCount;
                bytes = encoding.GetBytes(tickCount.ToString());
            }

            // MD5 always yields 16 bytes, whatever the input length, so the steps below start from
            // a fixed-length hex string.
            bytes = new MD5CryptoServiceProvider().ComputeHash(bytes);

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                string hex = bytes[i].ToString(Module.dn<string>(3877536240u));
                builder.Append(hex);
            }

            string hash = builder.ToString();

            // The hash is joined behind its own reverse, doubling its length: "ab12" becomes
            // "21baab12".
            hash = Reverse(hash) + hash;
            char[] chars = hash.ToCharArray();
            // A fixed seed makes the permutation the same on every run, so the same input always
            // yields the same shuffled text.
            Shuffle(chars, 42);
            hash = new string(chars);

            // The string from Module.dq serves as the alphabet for both the padding and the
            // remapping below.
            chars = Module.dq<string>(2909776147u).ToCharArray();
            Random random = new Random(9001);
            builder.Clear();
            builder.Append(hash);
            // With seed 9001 the 32 padding characters are the same every time; those at odd
            // positions 1, 3, 5 and so on are lowercased.
            for (int i = 0; i < 32; i++)
            {
                char ch = chars[random.Next(chars.Length)];
                if ((i & 1) != 0)
                    ch = char.ToLower(ch);
                builder.Append(ch);
            }

            hash = builder.ToString();
            builder.Clear();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each character is remapped by its code plus its position, wrapped to the
                // alphabet length. For instance, '0' (code 48) at i = 5 gives 53, which with a
                // 20-character alphabet is index 13, and since 13 + 5 is even its case is kept.
                int index = hash[i] + i;
                index %= chars.Length;
                char ch = chars[index];
                if (((index + i) & 1) != 0)
                    ch = char.ToLower(ch);
                builder.Append(ch);
            }

            hash = Reverse(builder.ToString());
            // UTF-7 output is pure ASCII, so reading it back as UTF-8 keeps directly encoded
            // characters unchanged and turns any other character into its escaped ASCII form,
            // which can change the length.
            bytes = Encoding.UTF7.GetBytes(hash);
            hash = Encoding.UTF8.GetString(bytes);
            chars = hash.ToCharArray();
            // This second fixed-seed shuffle is also repeatable, so it keeps the result
            // deterministic.
            Shuffle(chars, -1337);
            hash = new string(chars);

            builder.Clear();
            // Only even positions are kept, so the result has half the length rounded up: 7
            // characters keep indexes 0, 2, 4 and 6, giving 4.
            for (int i = 0; i < hash.Length; i += 2)
            {
                builder.Append(hash[i]);
            }

            hash = builder.ToString();
            builder.Clear();
            return hash;
        }

        /// <summary>
        /// In-place Fisher-Yates shuffle: at each index it swaps with a random index from that
        /// index to the end, so every element ends up somewhere in the array and none is lost or
        /// duplicated.
        /// </summary>
        public static void Shuffle<T0>(T0[] array, int seed)
        {
            // A seed of 0 means a time-seeded Random, whose order is not repeatable; any other
            // seed gives the same permutation for arrays of the same length.
            Random random = seed == 0 ? new Random() : new Random(seed);
            for (int index1 = 0; index1 < array.Length; ++index1)
            {
                T0 obj = array[index1];
                // The upper bound of Next is exclusive, so index2 runs from index1 to Length - 1,
                // and index1 itself is a possible pick, which leaves that element in place.
                int index2 = random.Next(index1, array.Length);
                array[index1] = array[index2];
                array[index2] = obj;
            }
        }

        /// <summary>
        /// Returns the characters in reverse order, so "abc" becomes "cba"; an empty string stays
        /// empty.
        /// </summary>
        public static string Reverse(string str)
        {
            char[] charArray = str.ToCharArray();
            Array.Reverse(charArray);
            str = new string(charArray);
            return str;
        }

        /// <summary>
        /// Captures the signature of the current machine.
        /// </summary>
        /// <param name="omitOperatingSystem">
        /// A value indicating whether the operating system is left out.
        /// </param>
        /// <returns>
        /// The captured <see cref="MachineSignature"/> object.
        /// </returns>
        internal static MachineSignature Capture(bool omitOperatingSystem)
        {
            // Fields are filled from Environment at the moment of the call, so two captures differ
            // if, for example, a drive is added in between.
            MachineSignature signature = new MachineSignature();
            signature.ComputerName = Environment.MachineName;
            signature.UserName = Environment.UserName;

            if (omitOperatingSystem)
            {
                // A null OS version also serializes as null, which keeps it out of the hash input.
                signature.operatingSystem = null;
            }
            else
            {
                // Cloning gives the snapshot its own OperatingSystem instance instead of the one
                // Environment returns.
                signature.operatingSystem = (OperatingSystem)Environment.OSVersion.Clone();
            }

            signature.is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            signature.systemDirectory = Environment.SystemDirectory;
            signature.processorCount = Environment.ProcessorCount;
            // Drive names are kept in the order the system reports them, and Equals depends on
            // that order.
            signature.logicalDriveNames = Environment.GetLogicalDrives();
            signature.userDomainName = Environment.UserDomainName;

            return signature;
        }

        /// <summary>
        /// Reads the machine signature from a stream.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// The read <see cref="MachineSignature"/> object.
        /// </returns>
        internal static MachineSignature Deserialize(Stream stream)
        {
            // Assumes the stream holds exactly the text Serialize wrote: UTF-8 Base64 of a
            // BinaryFormatter payload.
            byte[] bytes = new byte[stream.Length];

            stream.Read(bytes, 0, bytes.Length);

            // Text that is not valid Base64 makes FromBase64String throw a FormatException before
            // any deserialization.
            bytes = Convert.FromBase64String(Encoding.UTF8.GetString(bytes));

            using (MemoryStream innerStream = new MemoryStream(bytes))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Simple style matches the setting Serialize uses, so assembly identity is
                // resolved by simple name and not by full version.
                formatter.AssemblyFormat =
                    System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

                // A payload that holds some other type throws InvalidCastException at this cast.
                return (MachineSignature)formatter.Deserialize(innerStream);
            }
        }

        /// <summary>
        /// Writes the machine signature to a stream.
        /// </summary>
        /// <param name="signature">
        /// The signature.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        internal static void Serialize(MachineSignature signature, Stream stream)
        {
            // The binary payload is built in memory first so it can be Base64-encoded in one piece
            // before anything reaches the caller's stream.
            using (MemoryStream innerStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.AssemblyFormat =
                    System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Serialize(innerStream, signature);
                // Rewinding is required: after Serialize the position sits at the end, and the
                // Read below would copy nothing.
                innerStream.Position = 0;

                byte[] bytes = new byte[innerStream.Length];
                innerStream.Read(bytes, 0, bytes.Length);

                // Base64 turns the binary payload into ASCII text, and its UTF-8 bytes are what
                // GetMachineSignatureHash hashes and Deserialize expects.
                string text = Convert.ToBase64String(bytes);
                bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        #endregion
    }
}
