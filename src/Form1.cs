/*
 * Drives a firmware update of a KSP-100 over MIDI system-exclusive messages from a single Windows
 * form. On load it opens a MIDI input and output pair, asks the device for its identity, and exits
 * unless the device answers as the update-mode model. The Start button packs the image (the
 * embedded resource or a chosen file) into 7-bit bytes. It then sends a header, numbered data
 * packets and an end marker, waiting for the device's reply after each. Replies arrive on the MIDI
 * callback, which stores the last command byte and identity fields in static volatile fields that
 * the UI thread polls while pumping messages with Application.DoEvents.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using KSP100_Updater.Properties;

namespace EP411_Updater
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// These switches set the build variant. Production changes the title, logo and label
        /// wording; file-included hides file selection and sends Resources.romdata; boot-included
        /// preselects the boot-loader type.
        /// </summary>
        static bool IS_FOR_PRODUCTION = false;
        static bool IS_FILE_INCLUDED = true;
        static bool IS_INCLUDE_FILE_WITH_BOOT = false;
        /// <summary>
        /// Form1_Load overwrites this with four characters read from the embedded image.
        /// </summary>
        static string INCLUDE_FILE_VERSION = "0.00";

        public Form1()
        {
            InitializeComponent();
            // The culture name only selects between Chinese ("zh-CN") and English message text; a
            // file named china.sim in the working directory forces Chinese.
            mCurCulture = Thread.CurrentThread.CurrentUICulture.Name;
            if (File.Exists("china.sim"))
            {
                mCurCulture = "zh-CN";
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            if (IS_FOR_PRODUCTION)
            {
                this.Text = "01-AP-XN (KSP-100) Updater (" + this.ProductVersion + ")";
                pictureBox1.BackgroundImage = global::KSP100_Updater.Properties.Resources.jallavel_logo;
            }
            else if (IS_FILE_INCLUDED)
            {
                this.Text = "KSP-100 Updater";
            }
            else
            {
                this.Text = "KSP-100 Updater (" + this.ProductVersion + ")";
            }
            mRxCmd = CMD_ID.NONE;
            // 4,194,304 bytes (4 MiB) is the largest file FileSelectButton_Click accepts;
            // mDecodedData is sized from this same limit.
            mMaxFileSize = 4194304;
            if (IS_FILE_INCLUDED)
            {
                label3.Visible = false;
                FileNameLabel.Visible = false;
                FileSelectButton.Visible = false;

                // The version text is the four bytes at offsets 32 to 35 of the embedded image,
                // each taken as one character.
                char[] verChars = { (char)Resources.romdata[VER_INFO_POS], (char)Resources.romdata[VER_INFO_POS + 1], (char)Resources.romdata[VER_INFO_POS + 2], (char)Resources.romdata[VER_INFO_POS + 3] };
                INCLUDE_FILE_VERSION = new string(verChars);
                if (IS_FOR_PRODUCTION)
                {
                    label1.Text = "01-AP-XN (KSP-100) Updater for Version " + INCLUDE_FILE_VERSION;
                }
                else
                {
                    label1.Text = "KSP-100 Updater for Version " + INCLUDE_FILE_VERSION;
                }
                if (IS_INCLUDE_FILE_WITH_BOOT)
                {
                    BootButton.Checked = true;
                }
                StartButton.Enabled = true;
            }
            else
            {
                FileNameLabel.Visible = true;
                FileSelectButton.Visible = true;
            }
            // InitMidi must run before VerCheck, because VerCheck returns UNKNOWN at once while no
            // MIDI output is open.
            InitMidi();

            // KSP-100 detection
            ID_TYPE tId = VerCheck();
            if (tId == ID_TYPE.UNKNOWN)
            {
                if (mCurCulture.Equals("zh-CN"))
                {
                    MessageBox.Show("在启动这个应用之前，USB与KSP-100连接，请启动KSP-100。");
                }
                else {
                    MessageBox.Show("Please connect to KSP-100 with USB." + System.Environment.NewLine + "And, powered up KSP-100 before this application.");
                }
				// The process exits unless the user's domain name is DEVDOMAIN; on that domain the
				// form stays open with the Finish button shown.
				if (System.Environment.UserDomainName != "DEVDOMAIN")
				{
	
	                Close();
	                System.Environment.Exit(0);
				}
				 
				FinishButton.Visible = true;
                return;
            }
            else if (tId == ID_TYPE.KSP100_MAIN) {
                if (mCurCulture.Equals("zh-CN"))
                {
                    MessageBox.Show("请以更新模式再启动KSP。");
                }
                else
                {
                    MessageBox.Show("Please restart KSP-100 with UPDATE Mode.");
                }
				if (System.Environment.UserDomainName != "DEVDOMAIN")
				{
                	Close();
                	System.Environment.Exit(0);
				}
            }



        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            CloseMidi();
        }


        //  MIDI 
        private static volatile int mKSPVer=-1;
        /// <summary>
        /// Together with mKSPVer above, this holds the identity fields that PharseSysEx fills from
        /// the MIDI callback. VerCheck resets both and waits for mKSPVer to turn non-negative.
        /// </summary>
        private static volatile int mModelCode = 0;
        /// <summary>
        /// Holds the packed image. Packing grows data by 8/7, so a file of the allowed 4 MiB packs to
        /// 4,793,491 bytes; the buffer holds 8 bytes for every started group of 7.
        /// </summary>
        private static byte[] mDecodedData = new byte[(4 * 1024 * 1024 + 6) / 7 * 8];

        /// <summary>
        /// This is a standard MIDI Identity Request addressed to device ID 0x10; the device answers
        /// with sub-IDs 06 02.
        /// </summary>
        private static readonly byte[] MsgIDReq = { 0xF0, 0x7E, 0x10, 0x06, 0x01, 0xF7 };
        /// <summary>
        /// Only its first five bytes are used, as the expected start of an identity reply in
        /// PharseSysEx.
        /// </summary>
        private static readonly byte[] MsgInquily = { 0xF0, 0x7E, 0x10, 0x06, 0x02, 0x41, 0x5A, 0x00, 0x00, 0x60, 0x00, 0x00, 0x00, 0x00, 0xF7 };
        private static readonly byte[] MsgMainInquily = { 0xF0, 0x7E, 0x10, 0x06, 0x02, 0x41, 0x5A, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0xF7 };

        /// <summary>
        /// PutHeader writes a four-byte type tag into bytes 5 to 8 of this shared array before
        /// sending it.
        /// </summary>
        private static byte[] MsgHeader = { 0xF0, 0x7E, 0x10, 0x07, 0x01, 0x42, 0x49, 0x4e, 0x20, 0x00, 0x00, 0x00, 0x00, 0xF7 };
        /// <summary>
        /// Every data packet starts with these five bytes; PutData copies them once and fills the
        /// rest for each packet.
        /// </summary>
        private static byte[] MsgDataTop = { 0xF0, 0x7E, 0x10, 0x07, 0x02 };
        private static readonly byte[] MsgEOF = { 0xF0, 0x7E, 0x10, 0x7B, 0x00, 0xF7 };

        /// <summary>
        /// The values equal the command byte (byte 3) of device messages, so a received byte casts
        /// straight to this enum; NONE marks that no reply has arrived yet.
        /// </summary>
        private enum CMD_ID : int
        {
            INQUILY = 0x06,
            EOF = 0x7B,
            WAIT = 0x7C,
            CANCEL = 0x7D,
            NAK = 0x7E,
            ACK = 0x7F,
            NONE = 0xFF
        }

        private enum ID_TYPE : int
        {
            UNKNOWN = 0,
            KSP100_MAIN = 1,
            KSP100_UPDATE = 2
        }

        /// <summary>
        /// This selects the tag PutHeader writes; StartButton_Click picks it from the radio
        /// buttons.
        /// </summary>
        private enum DATA_TYPE : int
        {
            LOADER = 0,
            UPDATER = 1,
            APPLI = 2
        }

        /// <summary>
        /// This holds the last command byte received. It is set to NONE before each send so the
        /// polling loops can tell when a reply has come.
        /// </summary>
        private static volatile CMD_ID mRxCmd;
        private static int mMaxFileSize;
        /// <summary>
        /// MakeDataPackets sets this to the packed length in mDecodedData, and PutData sends
        /// exactly that many bytes.
        /// </summary>
        private static int mDecodedSize;


        private static String mCurCulture;

        /// <summary>
        /// For the first input whose name begins with "KSP-100", this pairs it with the first
        /// output of that name and opens both up to ten times, each try with a 1000 ms identity
        /// check. It returns after that pair whether or not any check succeeded.
        /// </summary>
        public void InitMidi()
        {
            bool connected = false;
            //MIDI OUTポートのデバイス数を取得する
            int midioNum = MIDIOut.GetNumDevs();
            int midiiNum = MIDIIn.GetNumDevs();
            string desc;

            for (int inp = 0; inp < midiiNum; inp++)
            {
                desc = MIDIIn.GetDevName(inp);
                if (desc.Length >= 7 && desc.Substring(0, 7) == "KSP-100")
                {
                    for (int i = 0; i < midioNum; i++)
                    {
                        desc = MIDIOut.GetDevName(i);
                        if (desc.Length >= 7 && desc.Substring(0, 7) == "KSP-100")
                        {
                            for (int w = 0; w < 10; w++)
                            {
                                MIDIIn.SetDeviceNo(inp);
                                MIDIIn.Open(MidiReceiver_MidiReceived);  // start midi reception
                                MIDIOut.SetDeviceNo(i);
                                MIDIOut.Open();

                                if (VerCheck(1000) != ID_TYPE.UNKNOWN)
                                {
                                    connected = true;
                                    return;
                                }
                                // Both ports are closed after a failed check so the next try
                                // reopens them from scratch.
                                MIDIIn.Close();
                                MIDIOut.Close();
                            }
                            return;
                        }
                    }
                }
            }
            // This runs only when no input's name begins with "KSP-100". Then every output is
            // tried against every input for five rounds, and the first pair whose identity check
            // answers within the 100 ms default is left open.
            if (!connected)
            {
                for (int tWait = 0; tWait < 5; tWait++)
                {
                    for (int i = 0; i < midioNum; i++)
                    {
                        desc = MIDIOut.GetDevName(i);
                        MIDIOut.SetDeviceNo(i);
                        if (MIDIOut.Open() != 0)
                        {
                            if (mCurCulture.Equals("zh-CN")) {
                                MessageBox.Show("错误: MIDI设备不能使用");
                            }
                            else
                            {
                                MessageBox.Show("Error: Cannnot open MIDI device.");
                            }
                            // An output that fails to open is skipped after the message, so the scan
                            // goes on to the next one.
                            continue;
                        }
                        for (int inp = 0; inp < midiiNum; inp++)
                        {
                            desc = MIDIIn.GetDevName(inp);

                            {
                                MIDIIn.SetDeviceNo(inp);
                                MIDIIn.Open(MidiReceiver_MidiReceived);  // start midi reception
                                if (VerCheck() != ID_TYPE.UNKNOWN)
                                {
                                    connected = true;
                                    break;
                                }
                                // A failed input is closed before the next is opened; the output
                                // stays open across the inner loop and is closed only after all
                                // inputs fail.
                                MIDIIn.Close();
                            }
                        }
                        if (connected)
                        {
                            return;
                        }
                        MIDIOut.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Messages of three bytes or fewer are ignored, so short channel messages never reach the
        /// SysEx parser.
        /// </summary>
        public void MidiReceiver_MidiReceived(object sender, MidiInNativeEventArgs e)
        {
            if (e.ReceiveData.Length > 3)
            {
                PharseSysEx(e.ReceiveData);
            }
        }

        /// <summary>
        /// Only universal non-real-time messages (byte 1 is 0x7E) for device ID 0x10 are accepted.
        /// Byte 3 is stored as the reply command for whichever send loop is waiting.
        /// </summary>
        private void PharseSysEx(byte[] dat)
        {
            if (dat[0x01] == 0x7E && dat[0x02] == 0x10)
            {
                mRxCmd = (CMD_ID)dat[3];
                if ((CMD_ID)dat[3] == CMD_ID.INQUILY && dat[4] == 0x02)
                {
                    Boolean flag = true;
                    // For an identity reply, the first five bytes must equal F0 7E 10 06 02; any
                    // mismatch leaves the identity fields untouched.
                    for (int i = 0; i < 5; i++)
                    {
                        if (dat[i] != MsgInquily[i])
                        {
                            flag = false;
                        }
                    }
                    if (flag)
                    {

                        // The model code is bytes 6 to 9 big-endian and the version is bytes 12
                        // and 13 little-endian. For example, 5A 00 00 60 gives 0x5A000060 (update
                        // mode), and byte 12 = 0x05 with byte 13 = 0x01 gives version 261. The
                        // version is written last because VerCheck stops waiting as soon as it is
                        // non-negative.
                        mModelCode = dat[6]*256*256*256 + dat[7]*256*256 + dat[8]*256 + dat[9];
                        mKSPVer = dat[13]*256 + dat[12];
                    }
                }
            }
        }

        public void CloseMidi()
        {
            MIDIOut.Close();
            MIDIIn.Close();
        }

        /// <summary>
        /// Sends an identity request, then pumps UI messages until PharseSysEx stores a version or
        /// tTimeOut milliseconds pass. It returns UNKNOWN on timeout, when no output is open, or
        /// for an unrecognized model code.
        /// </summary>
        private ID_TYPE VerCheck(int tTimeOut = 100)
        {
            if (!MIDIOut.IsOpen())
            {
                return ID_TYPE.UNKNOWN;
            }
            // Both fields are reset to -1 so a reply from an earlier check cannot end this wait.
            mModelCode = -1;
            mKSPVer = -1;
            MIDIOut.SendLongMsg(MsgIDReq);
            DateTime Tfrom = DateTime.Now;
            while (mKSPVer < 0)
            {
                TimeSpan elapsed = DateTime.Now - Tfrom;
                if (elapsed.TotalMilliseconds > tTimeOut)
                {
                    return ID_TYPE.UNKNOWN;
                }
                System.Windows.Forms.Application.DoEvents();
            }
            if (mModelCode == 0x5A000060)
            {
                return ID_TYPE.KSP100_UPDATE;
            }
            else if (mModelCode == 0x5A010100)
            {
                return ID_TYPE.KSP100_MAIN;
            }
            return ID_TYPE.UNKNOWN;
        }

        /// <summary>
        /// Sends the header and waits up to five seconds for a reply; only ACK counts as success,
        /// and any other reply or silence returns false.
        /// </summary>
        private Boolean PutHeader(DATA_TYPE type = DATA_TYPE.APPLI)
        {
            switch (type)
            {
                // The default case (APPLI) leaves bytes 5 to 8 as they currently are in the shared
                // array.
                case DATA_TYPE.LOADER:
                    MsgHeader[5] = 0x42;
                    MsgHeader[6] = 0x4F;
                    MsgHeader[7] = 0x4F;
                    MsgHeader[8] = 0x54;
                    break;
                case DATA_TYPE.UPDATER:
                    MsgHeader[5] = 0x50;
                    MsgHeader[6] = 0x52;
                    MsgHeader[7] = 0x4D;
                    MsgHeader[8] = 0x20;
                    break;
                default:
                    break;
            }
            mRxCmd = CMD_ID.NONE;
            MIDIOut.SendLongMsg(MsgHeader);
            DateTime t = DateTime.Now;
            while (mRxCmd == CMD_ID.NONE)
            {
                TimeSpan elapsed = DateTime.Now - t;
                if (elapsed.TotalSeconds > 5)
                {
                    return false;
                }
                System.Windows.Forms.Application.DoEvents();
            }
            if (mRxCmd != CMD_ID.ACK)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Splits the packed data into packets of up to 128 payload bytes: the 5-byte prefix,
        /// sequence number, payload length minus one, payload, checksum and F7. For example, 300
        /// packed bytes go out as 128, 128 and 44 bytes, with the last message resized to 53 bytes
        /// and a length byte of 43.
        /// </summary>
        private Boolean PutData()
        {
            byte[] tmsg = new byte[137];
            int idxS = 0, tp;
            byte sn = 0;
            Array.Copy(MsgDataTop, tmsg, 5);
            progressBar1.Maximum = mDecodedSize;
            while (idxS < mDecodedSize)
            {
                progressBar1.Value = idxS;
                System.Windows.Forms.Application.DoEvents();
                if ((mDecodedSize - idxS) > 128)
                {
                    tp = 128;
                }
                else
                {
                    tp = mDecodedSize - idxS;
                    // Only the final chunk is shorter, so resizing here puts the checksum and F7
                    // at the end of the array.
                    Array.Resize(ref tmsg, tp + 9);
                }
                tmsg[5] = sn;
                // Storing length minus one keeps a full 128-byte chunk at 127, which fits in a
                // 7-bit data byte.
                tmsg[6] = (byte)(tp - 1);
                Array.Copy(mDecodedData, idxS, tmsg, 7, tp);
                byte csum = 0;
                // The checksum is the XOR of every byte from index 1 through the last payload
                // byte, leaving out the leading F0 and the checksum and F7 slots.
                for (int i = 1; i < tmsg.Length-2; i++)
                {
                    csum ^= tmsg[i];
                }
                tmsg[7 + tp]= csum;
                tmsg[7 + tp + 1] = 0xF7;

                // put Data
                mRxCmd = CMD_ID.NONE;
                MIDIOut.SendLongMsg(tmsg);
                DateTime t = DateTime.Now;
                while (mRxCmd == CMD_ID.NONE)
                {
                    TimeSpan elapsed = DateTime.Now - t;
                    if (elapsed.TotalSeconds > 5)
                    {
                        if (mCurCulture.Equals("zh-CN"))
                        {
                            MessageBox.Show("错误: 不返回");
                        }
                        else
                        {
                            MessageBox.Show("Error. No reply.");
                        }
                        return false;
                    }
                    System.Windows.Forms.Application.DoEvents();
                }
                // A NAK leaves idxS and sn unchanged, so the loop resends the identical packet;
                // ACK advances and any other reply fails.
                if (mRxCmd != CMD_ID.NAK)
                {
                    if (mRxCmd == CMD_ID.ACK)
                    {
                        idxS += tp;
                        sn++;
                        // Sequence numbers run from 0 to 127 and then wrap, so they stay valid
                        // 7-bit data bytes.
                        sn &= 0x7F;
                    }
                    else {
                        if (mCurCulture.Equals("zh-CN"))
                        {
                            MessageBox.Show("错误: 手順");
                        }
                        else
                        {
                            MessageBox.Show("Error. Sequence error.");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the end marker. Only a WAIT reply counts as success, and StartButton_Click then
        /// watches for that state to change.
        /// </summary>
        private Boolean PutEOF()
        {
            mRxCmd = CMD_ID.NONE;
            MIDIOut.SendLongMsg(MsgEOF);
            DateTime t = DateTime.Now;
            while (mRxCmd == CMD_ID.NONE)
            {
                TimeSpan elapsed = DateTime.Now - t;
                if (elapsed.TotalSeconds > 5)
                {
                    if (mCurCulture.Equals("zh-CN"))
                    {
                        MessageBox.Show("错误: 不返回");
                    }
                    else
                    {
                        MessageBox.Show("Error. No reply.");
                    }
                    return false;
                }
                System.Windows.Forms.Application.DoEvents();
            }
            if (mRxCmd == CMD_ID.WAIT)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs header, data and end marker strictly in that order, bolding each stage's label as
        /// it begins. A failed stage shows a message and returns with the Start button still
        /// hidden.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            DATA_TYPE tType;
            StartButton.Visible = false;
            Cursor.Current = Cursors.WaitCursor;

            mDecodedSize = MakeDataPackets();
            label3.Font = new Font(label3.Font, FontStyle.Bold);
            if (BootButton.Checked)
            {
                tType = DATA_TYPE.LOADER;
            }
            else {
                if (UpdButton.Checked)
                {
                    tType = DATA_TYPE.UPDATER;
                }
                else {
                    tType = DATA_TYPE.APPLI;
                }
            }
            if (!PutHeader(tType))
            {
                if (mCurCulture.Equals("zh-CN"))
                {
                    MessageBox.Show("错误: Header");
                    return;
                }
                MessageBox.Show("Error. Cannot set header.");
                return;
            }
            label4.Font = new Font(label4.Font, FontStyle.Bold);
            if (!PutData())
            {
                if (mCurCulture.Equals("zh-CN"))
                {
                    MessageBox.Show("错误: 没能送全部的数据");
                    return;
                }
                MessageBox.Show("Error. Cannot send all data.");
                return;
            }
            label5.Font = new Font(label5.Font, FontStyle.Bold);
            if (!PutEOF())
            {
                if (mCurCulture.Equals("zh-CN"))
                {
                    MessageBox.Show("错误: 不能记录");
                    return;
                }
                MessageBox.Show("Error. Cannot write memory.");
                return;
            }
            if (mCurCulture.Equals("zh-CN"))
            {
                label5.Text = "记录中... 请稍微等候";
            } else {
                label5.Text = "ROM Writing... Please wait a moment.";
            }
            // Waits up to 30 seconds while the last reply stays WAIT; any other command the device
            // sends ends the wait and is reported as completed.
            DateTime t = DateTime.Now;
            while (mRxCmd == CMD_ID.WAIT)
            {
                TimeSpan elapsed = DateTime.Now - t;
                if (elapsed.TotalSeconds > 30)
                {
                    Cursor.Current = Cursors.Default;
                    if (mCurCulture.Equals("zh-CN"))
                    {
                        label5.Text = "错误: 说不定能更新没";
                    }
                    else
                    {
                        label5.Text = "Time out occur... Maybe cannot update. See KSP-100 display.";
                    }
                    FinishButton.Text = "EXIT";
                    FinishButton.Visible = true;
                    FinishButton.Select();
                    return;
                }
                System.Windows.Forms.Application.DoEvents();
            }
            Cursor.Current = Cursors.Default;
            if (mCurCulture.Equals("zh-CN"))
            {
                label5.Text = "记录..... 结束";
            }
            else
            {
                label5.Text = "ROM Writing... Done.   Update Completed.";
            }
            FinishButton.Visible = true;
            FinishButton.Select();
        }

        /// <summary>
        /// Packs 8-bit data into 7-bit bytes. Each group of up to seven source bytes becomes a
        /// prefix byte holding their top bits (bit 6 for the first, down to bit 0 for the seventh),
        /// followed by their seven low bits. For example, the group 81 02 becomes 40 01 02. The
        /// packed length is the source length plus one per started group, so 10 bytes pack to 12.
        /// </summary>
        private int MakeDataPackets()
        {
            byte[] binData;
            if (IS_FILE_INCLUDED)
            {
                binData = Resources.romdata;
            }
            else
            {
                binData = File.ReadAllBytes(FileNameLabel.Text);
            }
            int Fsize = binData.Length;
            int i, idxS = 0, idxD = 0, cnt=0;
            while (idxS < Fsize)
            {
                cnt = ((Fsize - idxS) > 7) ? 7 : (Fsize - idxS);
                // The prefix must be cleared first because the buffer is reused across runs and
                // bits are only ORed in.
                mDecodedData[idxD] = 0;
                for (i = 0; i < cnt; i++)
                {
                    mDecodedData[idxD + i + 1] = (byte)(binData[idxS + i] & 0x7F);
                    if ((binData[idxS + i] & 0x80) != 0)
                    {
                        mDecodedData[idxD] |= (byte)(1 << (6 - i));
                    }
                }
                idxS += cnt;
                idxD += (cnt + 1);
            }
            return idxD;
       }

        private void FileSelectButton_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "Binary File|*.bin|All Files(*.*)|*.*";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(openFileDialog1.FileName))
                {
                    FileInfo CFile = new FileInfo(openFileDialog1.FileName);
                    // Files above mMaxFileSize are refused so the packed image fits in
                    // mDecodedData.
                    if (CFile.Length > mMaxFileSize)
                    {
                        MessageBox.Show("Error. Cannot read.");
                        FileNameLabel.Text = "";
                        StartButton.Enabled = false;
                        return;
                    }
                    FileNameLabel.Text = openFileDialog1.FileName;
                    StartButton.Enabled = true;
                    progressBar1.Enabled = true;
                }
                else
                {
                    FileNameLabel.Text = "";
                    StartButton.Enabled = false;
                }
            }
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {

            var rect = this.ClientRectangle;
            if (rect.Height == 0 || this.ClientRectangle.Width == 0)
            {
                // 表示領域の大きさが0のとき return しないと例外発生する
                return;
            }

            // Paints a gradient from AntiqueWhite to DarkOrange at a 10 degree angle across the
            // client area.
            var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
        this.ClientRectangle,//矩形領域
        Color.AntiqueWhite, //短傾領域の開始点色
        Color.DarkOrange, //短傾領域の終点色 
        10.0F);
            e.Graphics.FillRectangle(brush, this.ClientRectangle);
            brush.Dispose();

        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+D shows the data type group; KeyPreview is set in the designer so the form sees
            // the key before the focused control.
            if (e.KeyCode == Keys.D && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                TypeGroupBox.Visible = true;
            }
        }

        /// <summary>
        /// Closing the form raises FormClosed, which closes both MIDI ports.
        /// </summary>
        private void FinishButton_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
