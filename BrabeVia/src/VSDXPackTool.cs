/*
 * Builds a voice-bank pack from a marker list (VSDXMF) and the audio and vssf files beside it.
 * Load reads the list and records its folder, and StartPack checks every entry's inputs, marks and
 * files. If all entries pass, StartPack starts a worker thread: Pack runs windowed FFT analysis
 * over each entry's marked span, keeping per-frame peak and valley spectra plus the frequency and
 * ZEnd values read from the vssf file. Write then stores these as .vsdx, .vsdx+ and .vsdxindex
 * files next to the folder. Update polls the shared flags, PackIndex and error to show progress.
 * ChangeZEnd and ReZEnd edit the ZEnd lists inside the vssf files directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
namespace BrabeVia
{
    /// <summary>
    /// The public fields are scene UI references read and written throughout; Load must run first,
    /// since StartPack, ChangeZEnd and ReZEnd all start from the loaded VSDXMFs list and
    /// FolderPath.
    /// </summary>
    public class VSDXPackTool : MonoBehaviour
    {
        /// <summary>
        /// Rate given to VSMath in Awake before any file is seen; Pack later re-initializes VSMath
        /// to each file's rate, so StartPack's half-rate check and low-cut bands use whichever rate
        /// was set last.
        /// </summary>
        private int SamplesPerSec = 44100;
        //错误容忍度
        private int maxError = 100;
        public Text VSDXMFName;
        public Text Info;
        public GameObject LoadButton;
        public GameObject StartButton;
        /// <summary>
        /// Filled by Load; each entry names a symbol, an audio file (or '#' plus another symbol
        /// whose data it reuses) and the millisecond marks CP, PP, SP, EP and Overlap.
        /// </summary>
        private List<VSDXMF> VSDXMFs;//VSDXMF队列
        /// <summary>
        /// Audio and vssf names are resolved inside this directory, and the three output files are
        /// written beside it as FolderPath plus an extension.
        /// </summary>
        private string FolderPath;//打包源目录路径
        /// <summary>
        /// Shared between the worker thread, which advances it in Pack and resets it twice in
        /// Write, and Update, which reads it each frame to show progress.
        /// </summary>
        private int PackIndex = 0;//打包索引
        /// <summary>
        /// These three flags are set by the worker thread and read by Update on the main thread.
        /// </summary>
        private bool IsPacking = false;//打包中标记
        private bool IsWriting = false;//写入中标记
        private bool IsSucceed = false;//成功标记
        private Thread packThread;
        public InputField HF;
        public InputField LF;
        /// <summary>
        /// Parsed in StartPack from HF and LF; hf must be the smaller of the two.
        /// </summary>
        private float hf;
        private float lf;
        public InputField LowCutF;//低切频率
        public InputField LowCutGain;//衰减
        /// <summary>
        /// One gain factor for each band below the low-cut frequency, built in StartPack.
        /// </summary>
        private float[] lowCutR;//抑制系数
        public InputField VLerp;//平滑帧数
        private int vLerp;

        //音峰数组
        private List<List<float[]>> Peaks = new List<List<float[]>>();
        /// <summary>
        /// Like Peaks above: one list per packed entry in VSDXMFs order, skipping '#' entries, with
        /// one 513-value array per analysis frame. Frequency, ZEnd and Phases share this indexing.
        /// </summary>
        private List<List<float[]>> Valleys = new List<List<float[]>>();
        //音高
        private List<List<float>> Frequency = new List<List<float>>();
        /// <summary>
        /// Per-frame values copied from each entry's vssf file, aligned with that entry's spectrum
        /// frames.
        /// </summary>
        private List<List<float>> ZEnd = new List<List<float>>();
        //相位队列
        private List<float[]> Phases = new List<float[]>();
        //symbol位置索引
        private Dictionary<string, SymbolIndex> SymbolIndexs = new Dictionary<string, SymbolIndex>();

        //---------古典段音反馈部分-------------
        public InputField CutF;//截止频率
        public InputField Lerp;//过渡时长
        public InputField Voiceless;//清音列表

        //控制台输出文本
        private string InfoText
        {
            get { return Info.text; }
            set { Info.text = value; }
        }
        //档位切换频率输入结束，将音名转换为频率
        public void OnHFInputEnd()
        {
            // Pitch.Count serves as the no-match result, so text that is not a pitch name, such as
            // a plain number, is left as typed; a recognized name is replaced by its frequency so
            // StartPack can parse it.
            Pitch p = Theory.GetPitch(HF.text);
            if (p != Pitch.Count)
            {
                HF.text = Theory.GetFrequency(p).ToString();
            }
        }
        public void OnLFInputEnd()
        {
            Pitch p = Theory.GetPitch(LF.text);
            if (p != Pitch.Count)
            {
                LF.text = Theory.GetFrequency(p).ToString();
            }
        }
        /// <summary>
        /// Awake runs before any button handler, so VSMath is set up before StartPack reads
        /// VSMath.SamplesPerSec and VSMath.hr.
        /// </summary>
        void Awake()
        {
            VSMath.Init(SamplesPerSec);
        }
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame

        void Update()
        {
            // LogError runs first. After an error, ExitPack has cleared IsPacking and IsWriting
            // and IsSucceed is false, so the last branch keeps the red text while turning the
            // buttons back on.
            LogError();
            // Runs on the main thread while Pack runs on the worker thread. PackIndex reaches
            // VSDXMFs.Count once the worker has done the last entry, so the shown entry is capped.
            int index = VSDXMFs == null ? 0 : Math.Min(PackIndex, VSDXMFs.Count - 1);
            // Checked in priority order: packing, writing, success, idle. The idle branch
            // re-enables the buttons every frame, which is how they return after a failed run.
            if (IsPacking)
            {
                InfoText = "正在打包" + VSDXMFs[index].Symbol + "\r\n当前第" + (index + 1).ToString() + "\\" + VSDXMFs.Count.ToString() + "个……";
                // Resizes the text box to the preferred size of its new content; the same line
                // follows most text changes in this class.
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
            }
            else if (IsWriting)
            {
                InfoText = "正在写入" + VSDXMFs[index].Symbol + "\r\n当前第" + (index + 1).ToString() + "\\" + VSDXMFs.Count.ToString() + "个……";
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
            }
            else if (IsSucceed)
            {
                InfoText = "打包成功！";
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                LoadButton.SetActive(true);
                StartButton.SetActive(true);
            }
            else
            {
                LoadButton.SetActive(true);
                StartButton.SetActive(true);
            }
        }

        //载入VSDXMF文件
        public void Load()
        {
            // A null path, as from a cancelled dialog, keeps the previous list and folder and only
            // shows the invalid-file message.
            string path = FileHandle.OpenFile("请选择VS标记文件", Filter.VSDXMFFILTER);
            if (path != null)
            {
                VSDXMFs = VSDXMF.ReadVSDXMF(path);
                FileInfo fi = new FileInfo(path);
                // For a marker file inside a folder named voice, FolderPath ends in voice and the
                // pack is later written beside that folder as voice.vsdx, voice.vsdx+ and
                // voice.vsdxindex.
                FolderPath = fi.Directory.FullName;
                VSDXMFName.text = path;
            }
            else
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">文件无效！</color>";
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
            }
        }
        //打包
        public void StartPack()
        {
            // Inputs are checked in order: smoothing count, low-cut, switch frequencies, then the
            // marker list. The first bad input stops StartPack with a red message, and only a list
            // with no messages starts the worker.
            try
            {
                // Convert.ToInt32 throws on non-integer text, which the catch turns into the
                // invalid-input message; zero and negatives are refused separately.
                vLerp = Convert.ToInt32(VLerp.text);
                if(vLerp <= 0)
                {
                    InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">平滑数值只能为正整数！</color>";
                    return;
                }
            }
            catch
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">平滑数值输入不合法！</color>";
                return;
            }
            //计算低切抑制值
            try
            {
                float _lowCutHz=Convert.ToSingle(LowCutF.text);
                float _lowCutGain=Convert.ToSingle(LowCutGain.text);
                // Cutoffs above half the current rate are refused.
                if(_lowCutHz> VSMath.SamplesPerSec / 2)
                {
                    InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">气声低切频率输入不合法！</color>";
                    return;
                }
                // Band i maps back to i / hr hertz, so hr acts as bands per hertz and bandCount
                // counts the bands below the cutoff.
                int bandCount= (int)(_lowCutHz * VSMath.hr);
                lowCutR = new float[bandCount];
                for(int i = 0; i < bandCount; i++)
                {
                    float _frequency = i / VSMath.hr;
                    // The gain acts in decibels per octave below the cutoff: a band one octave
                    // down has log2 = -1, so with a gain of 6 its factor is 10^(-6/20), about
                    // 0.50. Band 0 has frequency 0, whose log is negative infinity, so a positive
                    // gain gives it a factor of 0.
                    lowCutR[i] = Mathf.Pow(10, _lowCutGain * Mathf.Log(_frequency / _lowCutHz, 2) / 20);
                }
            }
            catch
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">气声低切数据输入不合法！</color>";
                return;
            }
            try
            {
                hf = Convert.ToSingle(HF.text);
                lf = Convert.ToSingle(LF.text);
                // Only hf strictly smaller than lf passes; equal values are refused as well.
                if (hf < lf)
                {
                }
                else
                {
                    InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">高档位应输入更小的频率！</color>";
                    return;
                }
            }
            catch
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">档位切换频率输入不合法！</color>";
                return;
            }
            if (VSDXMFs != null)
            {
                //检查标记列表
                List<string> checkSymbols = new List<string>();
                // Collects every message for the list; any non-empty result blocks packing.
                string InfoTemp = "";
                int ErrorCount = 0;
                for (int i = 0; i < VSDXMFs.Count; i++)
                {
                    VSDXMF temp = VSDXMFs[i];
                    // This checks only that a '#' reference leads, possibly through a chain, to a
                    // real entry. A reference cycle fails the check like a missing target.
                    if (!TryGetIndex(temp, 0))
                    {
                        InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">请检查第" + (i + 1) + "条标记" + temp.Symbol + "的复制源！</color>\r\n";
                        ErrorCount += 2;
                        // Each problem adds 2, and a check loop breaks once the count passes
                        // maxError (100). With the default, the 51st problem brings the count to
                        // 102, so at most 51 messages are gathered.
                        if (ErrorCount > maxError)
                        {
                            break;
                        }
                    }
                    // The symbol is added even when it is a duplicate, so IndexOf always reports
                    // its first occurrence. '#' entries are listed too, so a copy cannot share a
                    // name with its source.
                    int duplicateIndex = checkSymbols.IndexOf(temp.Symbol);
                    if (duplicateIndex != -1)
                    {
                        InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "与第" + (duplicateIndex + 1) + "条标记重复！</color>\r\n";
                        ErrorCount += 2;
                        if (ErrorCount > maxError)
                        {
                            break;
                        }
                    }
                    checkSymbols.Add(temp.Symbol);
                    // Entries whose FileName starts with '#' skip all file and mark checks because
                    // they have no audio of their own; FileName must be non-empty for this index.
                    if (temp.FileName[0] != '#')
                    {
                        int count;//文件总采样数
                        int samplesPerSec;//文件音频采样频率
                        try
                        {
                            // GetCount gives the file's total sample count and its own rate; the
                            // mark checks below use that rate, not VSMath's.
                            count = PCM.GetCount(FolderPath + "\\" + temp.FileName, out samplesPerSec);
                        }
                        catch
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "音频文件：" + temp.FileName + "无效！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                // An unreadable audio file ends the check at once, showing the
                                // messages gathered so far. Other problems instead move on to the
                                // next entry.
                                Info.text = InfoTemp;
                                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                                return;
                            }
                        }
                        // CP in milliseconds becomes a frame number with a hop of 512 samples. At
                        // 44100 Hz with CP 100, 4410 samples give frame 8, and gotoSample is 8 *
                        // 512 - 512 = 3584, the same start Pack calls preIndex. It is negative
                        // only for frame 0, so CP must reach 512 samples.
                        int gotoFrame = (int)(temp.CP / 1000F * samplesPerSec / 512);
                        int gotoSample = gotoFrame * 1024 / 2 - 512;
                        if (gotoSample < 0)
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "标记线位置过前！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Samples needed from gotoSample through EP's frame, plus 1024. With EP
                        // 500 in the example, 22050 samples give frame 43, so (43 - 8 + 1) * 512 +
                        // 1024 = 19456, and the file must hold at least 3584 + 19456 = 23040
                        // samples.
                        int analysisCount = ((int)(temp.EP / 1000F * samplesPerSec / 512) - gotoFrame + 1) * 1024 / 2 + 1024;
                        if (gotoSample + analysisCount > count)
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "标记线位置过后！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Marks must run CP ≤ PP ≤ SP < EP, with Overlap no later than PP;
                        // otherwise the entry gets the position message in the else branch.
                        if (temp.CP <= temp.PP && temp.PP <= temp.SP && temp.SP < temp.EP && temp.Overlap <= temp.PP)
                        {
                            if (!temp.Symbol.Contains(" "))
                            {
                                InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "名称不合法！</color>\r\n";
                                ErrorCount += 2;
                                if (ErrorCount > maxError)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Split(' ') gives two parts only when there is exactly one space, so
                            // "ka" and "a b c" both fail. The Contains test above gives the same
                            // message.
                            if (temp.Symbol.Split(' ').Length != 2)
                            {
                                InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "名称不合法！</color>\r\n";
                                ErrorCount += 2;
                                if (ErrorCount > maxError)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if (!File.Exists(FolderPath + "\\" + VSDXMFs[i].FileName))
                            {
                                InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "缺失音频文件：" + VSDXMFs[i].FileName + "！</color>\r\n";
                                ErrorCount += 2;
                                if (ErrorCount > maxError)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // The vssf name replaces the last three characters of the audio
                                // name, so "a.wav" becomes "a.vssf"; Pack and ChangeZEnd build it
                                // the same way.
                                string path = VSDXMFs[i].FileName.Substring(0, VSDXMFs[i].FileName.Length - 3) + "vssf";
                                if (!File.Exists(FolderPath + "\\" + path))
                                {
                                    InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "缺失vssf文件：" + path + "！</color>\r\n";
                                    ErrorCount += 2;
                                    if (ErrorCount > maxError)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                            }
                        }
                        else
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "位置不合法！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                        }
                    }

                }
                // Any gathered message stops the pack; the list must be corrected and StartPack
                // run again.
                if (InfoTemp != "")
                {
                    Info.text = InfoTemp;
                    Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                    return;
                }
                else
                {
                    // Buttons are hidden and IsPacking is set before the thread starts, so Update
                    // shows progress from the next frame and no second run can be started from the
                    // buttons meanwhile.
                    LoadButton.SetActive(false);
                    StartButton.SetActive(false);
                    IsSucceed = false;
                    IsPacking = true;

                    //新建线程运行打包程序
                    packThread = new Thread(Pack);
                    // Reset before Start so the worker begins at the first entry.
                    PackIndex = 0;
                    packThread.Start();
                }
            }
            else
            {
                VSDXMFName.text = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">请先载入VSDXMF文件！</color>";
            }
        }
        //是否报过错
        private string error = "";
        //报错值
        private string Error
        {
            get
            {
                return error;
            }
            // Setting Error also calls ExitPack so Update stops showing progress. Pack clears the
            // backing field directly, which leaves the flags as they are; an empty string means no
            // error.
            set
            {
                error = value;
                //如果报错，则退出打包状态
                ExitPack();
            }
        }
        /// <summary>
        /// Runs on packThread. For each entry with its own audio, it checks the marks against the
        /// decoded data and reads the vssf lists. It then analyses 2048-sample windows over the
        /// marked span and records the entry's block size and offset, and finally calls Write.
        /// Failures set Error, which clears the progress flags.
        /// </summary>
        private void Pack()
        {
            try
            {
                // Results from a previous run are discarded so lists and offsets start fresh.
                error = "";
                Peaks = new List<List<float[]>>();
                Valleys = new List<List<float[]>>();
                Frequency = new List<List<float>>();
                ZEnd = new List<List<float>>();
                Phases = new List<float[]>();
                SymbolIndexs = new Dictionary<string, SymbolIndex>();
                // Running byte offset of the next entry's block, stored in its SymbolIndex.
                int dataIndex = 0;
                // Each frame keeps 513 values: every second spectrum entry, indices 0 to 1024.
                int halfLen = 513;
                // Built once and reused for every frame of every file.
                List<float> window2048 = VSMath.BlackmanWin(2048);
                while (PackIndex < VSDXMFs.Count)
                {
                    // '#' entries add no data; Write gives them the block of the entry they point
                    // to.
                    if (VSDXMFs[PackIndex].FileName[0] != '#')
                    {
                        //读取wav
                        MonoStream stream = MonoStream.ReadWAV(FolderPath + "\\" + VSDXMFs[PackIndex].FileName);
                        if (stream == null)
                        {
                            Error = "音频文件：" + VSDXMFs[PackIndex].FileName + "无效！";
                            return;
                        }
                        // This compares against the rate VSMath was last set to, so each file is
                        // analysed at its own rate.
                        if (stream.SamplesPerSec != VSMath.SamplesPerSec)
                        {
                            VSMath.Init(stream.SamplesPerSec);
                        }
                        //标记线参数
                        float[] marks = new float[5];
                        // marks holds CP, PP, SP, EP and Overlap as positions in 512-sample hops
                        // from gotoSample. With CP at sample 4410, gotoFrame is 8, gotoSample is
                        // 4096, and marks[0] is (4410 - 4096) / 512, about 0.61.
                        float cp = VSDXMFs[PackIndex].CP / 1000F * stream.SamplesPerSec;
                        int gotoFrame = (int)(cp / 512f);
                        int gotoSample = gotoFrame * 1024 / 2;
                        // Here gotoSample is gotoFrame * 512 and preIndex is 512 earlier, matching
                        // StartPack's gotoSample.
                        int preIndex = gotoSample - 512;
                        marks[0] = (cp - gotoSample) / 512F;
                        marks[1] = (VSDXMFs[PackIndex].PP / 1000F * stream.SamplesPerSec - gotoSample) / 512F;
                        marks[2] = (VSDXMFs[PackIndex].SP / 1000F * stream.SamplesPerSec - gotoSample) / 512F;
                        float ep = VSDXMFs[PackIndex].EP / 1000F * stream.SamplesPerSec;
                        int analysisSample = ((int)(ep / 512f) - gotoFrame + 1) * 1024 / 2 + 1024;
                        marks[3] = (ep - gotoSample) / 512F;
                        marks[4] = (VSDXMFs[PackIndex].Overlap / 1000F * stream.SamplesPerSec - gotoSample) / 512F;
                        // Repeats StartPack's range checks against the decoded sample count, which
                        // is what GetRange reads from.
                        if (preIndex < 0)
                        {
                            Error = "第" + (PackIndex + 1) + "条标记" + VSDXMFs[PackIndex].Symbol + "标记线位置过前！";
                            return;
                        }
                        if (preIndex + analysisSample > stream.Data.Count)
                        {
                            Error = "第" + (PackIndex + 1) + "条标记" + VSDXMFs[PackIndex].Symbol + "标记线位置过后！";
                            return;
                        }
                        List<float> vssfFrequency;
                        List<float> vssfZEnd;

                        VSSF vssf = VSSF.Read(FolderPath + "\\" + VSDXMFs[PackIndex].FileName.Substring(0, VSDXMFs[PackIndex].FileName.Length - 3) + "vssf");
                        vssfFrequency = vssf.Frequency;
                        vssfZEnd = vssf.ZEnd;

                        List<float[]> XPeaks = new List<float[]>();//一个wav的所有XPeak
                        List<float[]> XValleys = new List<float[]>();//一个wav的所有XValley
                        List<float> XFrequency = new List<float>();//一个wav的所有Frequency
                        List<float> XZEnd = new List<float>();//一个wav的所有ZEnd
                        // The loop stops at whichever is smaller, the analysis frame count or the
                        // vssf frame count.
                        int frameCount = VSMath.GetFrameCount(analysisSample, 1024, 512);
                        for (int frame = 0; frame < Math.Min(frameCount, vssf.ZEnd.Count); frame++)
                        {
                            // vssf lists are indexed by frame over the whole file; analysis frame
                            // k reads vssf frame gotoFrame + k - 1, which exists because preIndex
                            // ≥ 0 means gotoFrame ≥ 1. Its 2048-sample window starts at gotoSample
                            // - 1024 + k * 512, centred on sample (gotoFrame + k) * 512, so with
                            // gotoSample 4096 frame 0 covers samples 3072 to 5119.
                            float fTemp = vssfFrequency[gotoFrame + frame - 1];
                            XFrequency.Add(fTemp);
                            float zTemp = vssfZEnd[gotoFrame + frame - 1];
                            XZEnd.Add(zTemp);
                            (float[] peak, float[] valley) = VSMath.GetPeakAndValley(VSMath.FFT2048(VSMath.Multiply(window2048, VSMath.GetRange(stream.Data, preIndex + 512 - 1024 + frame * 512, 2048))), fTemp, stream.SamplesPerSec, zTemp);
                            float[] XPeak = new float[halfLen];
                            float[] XValley = new float[halfLen];
                            for (int i = 0; i < halfLen; i++)
                            {
                                XPeak[i] = peak[i * 2] / 2;//缩小一半后是4音的振幅。
                                XValley[i] = valley[i * 2] / Mathf.Sqrt(2);//缩小一半后是2音的振幅，再缩小根2才是4音的平均振幅
                            }
                            XPeaks.Add(XPeak);
                            XValleys.Add(XValley);
                        }
                        // Each phase array starts with its own element count; with xPhaseLen 0 it
                        // is the single value 0 and the fill loop does not run.
                        int xPhaseLen = 0;
                        float[] XPhase = new float[xPhaseLen + 1];
                        XPhase[0] = xPhaseLen;
                        for (int j = 1; j <= xPhaseLen; j++)
                        {
                            XPhase[j] = 0;
                        }
                        Peaks.Add(XPeaks);
                        Valleys.Add(XValleys);
                        Frequency.Add(XFrequency);
                        ZEnd.Add(XZEnd);
                        Phases.Add(XPhase);
                        // Block size in bytes, four per value: the frame-count int, the phase
                        // array (count plus xPhaseLen values), and for each frame a frequency, a
                        // ZEnd and 513 spectrum values. With 36 frames this is (0 + 2 + 36 * 515)
                        // * 4 = 74168.
                        int headLen = (xPhaseLen + 2 + frameCount * (halfLen + 2)) * 4;
                        // Dictionary.Add throws on a repeated symbol; StartPack's duplicate check
                        // runs before any pack.
                        SymbolIndexs.Add(VSDXMFs[PackIndex].Symbol, new SymbolIndex(dataIndex, headLen, stream.SamplesPerSec, marks));
                        dataIndex += headLen;
                    }
                    // Advanced for '#' entries too, so the progress count covers every entry.
                    PackIndex++;
                }
                //打包完成，开始写入
                IsPacking = false;
                Write();
            }
            catch (Exception e)
            {
                // Write leaves PackIndex at a list end, so the shown entry is capped as in Update.
                int index = Math.Min(PackIndex, VSDXMFs.Count - 1);
                // Any exception, including one from Write, is reported with the entry number,
                // symbol and exception text through Error, which also clears the flags.
                Error = "打包第" + (index + 1) + "条标记" + VSDXMFs[index].Symbol + "时出错了！请叫阿福出来挨打！\r\n错误：" + e;
            }
        }
        /// <summary>
        /// Follows '#' references to the entry that owns audio and returns its SymbolIndex; the
        /// first matching symbol wins. Returns null when no symbol matches. It has no depth limit
        /// and relies on TryGetIndex having rejected cycles in StartPack.
        /// </summary>
        private SymbolIndex GetIndex(VSDXMF vsdxmf)
        {
            if (vsdxmf.FileName[0] == '#')
            {
                foreach (VSDXMF temp in VSDXMFs)
                {
                    // Drops the leading '#', so "#ka" looks up "ka".
                    string symbol = vsdxmf.FileName.Substring(1, vsdxmf.FileName.Length - 1);
                    if (temp.Symbol == symbol)
                    {
                        return GetIndex(temp);
                    }
                }
                return null;
            }
            else
            {
                return SymbolIndexs[vsdxmf.Symbol];
            }
        }
        /// <summary>
        /// Same walk as GetIndex without SymbolIndexs, so it can run before packing. depth counts
        /// hops, and a chain with more hops than entries must revisit one: with A pointing to #B
        /// and B to #A in a two-entry list, the third call has depth 2 and returns false.
        /// </summary>
        private bool TryGetIndex(VSDXMF vsdxmf, int depth)
        {
            if (vsdxmf.FileName[0] == '#')
            {
                //引用链长于列表，即循环引用
                if (depth >= VSDXMFs.Count)
                {
                    return false;
                }
                foreach (VSDXMF temp in VSDXMFs)
                {
                    string symbol = vsdxmf.FileName.Substring(1, vsdxmf.FileName.Length - 1);
                    if (temp.Symbol == symbol)
                    {
                        return TryGetIndex(temp, depth + 1);
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        //写入文件
        private void Write()
        {
            // Write stores the peak blocks in .vsdx, then the valley blocks in .vsdx+, then one
            // record per marker entry in .vsdxindex. IsSucceed is set only after all three are
            // written.
            IsWriting = true;
            // Reset so Update's progress follows the block being written; here it indexes packed
            // entries, which skip '#' entries.
            PackIndex = 0;
            //存储vsdx
            using (FileStream fs = new FileStream(FolderPath + ".vsdx", FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
                {
                    int TotalLen = Peaks.Count;
                    int halfLen=513;
                    while (PackIndex < TotalLen)
                    {
                        int frameCount = Peaks[PackIndex].Count;
                        // Block layout: frame count, then for each frame its frequency, ZEnd and
                        // 513 peak floats, then phase data.
                        bw.Write(frameCount);
                        for (int j = 0; j < frameCount; j++)
                        {
                            bw.Write(Frequency[PackIndex][j]);
                            bw.Write(ZEnd[PackIndex][j]);
                            for (int k = 0; k < halfLen; k++)
                            {
                                bw.Write(BitConverter.GetBytes(Peaks[PackIndex][j][k]), 0, 4);
                            }
                        }
                        // Only the first phase element, the count, is written here, while .vsdx+
                        // writes the whole array. With one-element arrays both files have the same
                        // block sizes, so one dataIndex fits both.
                        for (int j = 0; j < 1; j++)
                        {
                            bw.Write(Phases[PackIndex][j]);
                        }
                        PackIndex++;
                    }
                }
                fs.Close();
            }
            //存储vsdx+
            PackIndex = 0;
            using (FileStream fs = new FileStream(FolderPath + ".vsdx+", FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
                {
                    int TotalLen = Valleys.Count;
                    int halfLen = 513;
                    while (PackIndex < TotalLen)
                    {
                        int frameCount = Valleys[PackIndex].Count;
                        bw.Write(frameCount);
                        for (int j = 0; j < frameCount; j++)
                        {
                            bw.Write(Frequency[PackIndex][j]);
                            bw.Write(ZEnd[PackIndex][j]);
                            for (int k = 0; k < halfLen; k++)
                            {
                                // NaN valleys are written as 0.
                                bw.Write(BitConverter.GetBytes(float.IsNaN(Valleys[PackIndex][j][k]) ? 0 : Valleys[PackIndex][j][k]), 0, 4);
                            }
                        }
                        for (int j = 0; j < Phases[PackIndex].Length; j++)
                        {
                            bw.Write(Phases[PackIndex][j]);
                        }
                        PackIndex++;
                    }
                }
                fs.Close();
            }
            //存储vsdxindex
            using (FileStream fs = new FileStream(FolderPath + ".vsdxindex", FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
                {
                    // One record per entry, '#' entries included; each gets the SymbolIndex of the
                    // entry it resolves to, so copies share that entry's offset, length, rate and
                    // marks.
                    for (int i = 0; i < VSDXMFs.Count; i++)
                    {
                        // BinaryWriter writes the symbol as a length-prefixed UTF-8 string,
                        // followed by a four-byte 0.
                        bw.Write(VSDXMFs[i].Symbol);
                        bw.Write(0);
                        SymbolIndex si = GetIndex(VSDXMFs[i]);
                        // A reference that does not resolve stops writing with an error; the .vsdx
                        // and .vsdx+ files already written remain, and IsSucceed stays false.
                        if (si == null)
                        {
                            Error = "写入文件出错！请检查第" + (i + 1) + "条标记" + VSDXMFs[i].Symbol + "！";
                            return;
                        }
                        bw.Write(BitConverter.GetBytes(si.dataIndex), 0, 4);
                        bw.Write(BitConverter.GetBytes(si.dataCount), 0, 4);
                        bw.Write(BitConverter.GetBytes(si.samplesPerSec), 0, 4);
                        for (int j = 0; j < si.markIndex.Length; j++)
                        {
                            bw.Write(si.markIndex[j]);
                        }
                    }
                }
                fs.Close();
            }
            IsWriting = false;
            IsSucceed = true;
        }
        //退出打包状态
        private void ExitPack()
        {
            // Clearing both flags sends Update to its idle branch, which shows the buttons again.
            IsPacking = false;
            IsWriting = false;
        }
        //显示报错
        private void LogError()
        {
            // Repaints the error every frame while it is non-empty, so it stays visible until the
            // next Pack clears it.
            if (error != "")
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">" + error + "</color>";
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
            }
        }
        //添加截止标记
        public void ChangeZEnd()
        {
            // ChangeZEnd raises ZEnd values in each entry's vssf over the frames of its marked
            // region. The shape depends on whether each half of the two-part symbol is in the
            // voiceless list, and the file is then written back. Values only rise, through
            // Mathf.Max. Entries whose audio or vssf file is missing, '#' entries among them, are
            // skipped without a message.
            if(VSDXMFs == null)
            {
                VSDXMFName.text = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">请先载入VSDXMF文件！</color>";
                return;
            }
            float Cut, Lerp;
            List<string> VoicelessList;
            try
            {
                Cut = Convert.ToSingle(CutF.text);
                if (Cut < 0)
                {
                    InfoText= "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">截止频率不能小于0，请修改后重试！</color>";
                    Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                    return;
                }
                // Lerp is in seconds, since it later becomes frames as Lerp * rate / 512; 0.05 at
                // 44100 Hz is about 4.3 frames.
                Lerp = Convert.ToSingle(this.Lerp.text);
                if (Lerp < 0)
                {
                    InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">过渡时长不能小于0，请修改后重试！</color>";
                    Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                    return;
                }
                VoicelessList = VSMath.ToList(Voiceless.text.Split(' '));
                // An empty part counts as voiceless, so for a symbol like " a" the empty first
                // half takes the voiceless branch.
                VoicelessList.Add("");
            }
            catch
            {
                InfoText = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">输入格式有误，请修改后重试！</color>";
                Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
                return;
            }
            
            //检查标记列表
            string InfoTemp = "";
            int ErrorCount = 0;
            for (int i = 0; i < VSDXMFs.Count; i++)
            {
                VSDXMF temp = VSDXMFs[i];
                string path = FolderPath + "\\" + temp.FileName;
                if (File.Exists(path))
                {
                    string vssfPath = path.Substring(0, path.Length - 3) + "vssf";
                    if (File.Exists(vssfPath))
                    {
                        VSSF vssf = VSSF.Read(vssfPath);
                        int samplesPerSec;
                        // Same range checks as StartPack, using the rate read from the audio file.
                        int count = PCM.GetCount(path, out samplesPerSec);
                        int gotoFrame = (int)(VSDXMFs[i].CP / 1000F * samplesPerSec / 512);
                        int gotoSample = gotoFrame * 1024 / 2 - 512;
                        if (gotoSample < 0)
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "标记线位置过前！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        int endFrame = (int)(VSDXMFs[i].EP / 1000F * samplesPerSec / 512);
                        int analysisCount = (endFrame - gotoFrame + 1) * 1024 / 2 + 1024;
                        if (gotoSample + analysisCount > count)
                        {
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "标记线位置过后！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        if (temp.CP <= temp.PP && temp.PP <= temp.SP && temp.SP < temp.EP && temp.Overlap <= temp.PP)
                        {
                            if (!temp.Symbol.Contains(" "))
                            {
                                InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "名称不合法！</color>\r\n";
                                ErrorCount += 2;
                                if (ErrorCount > maxError)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            string[] symbols = temp.Symbol.Split(' ');
                            if (symbols.Length != 2)
                            {
                                InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "名称不合法！</color>\r\n";
                                ErrorCount += 2;
                                if (ErrorCount > maxError)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            //调整zEnd
                            bool firstVoiceless = VoicelessList.Contains(symbols[0]);
                            bool secondVoiceless = VoicelessList.Contains(symbols[1]);
                            // Editing starts one frame before gotoFrame, the same offset Pack uses
                            // when reading vssf frames.
                            int start = Math.Max(0, gotoFrame - 1);
                            if (firstVoiceless)
                            {
                                //碰音为清音
                                if (secondVoiceless)
                                {
                                    //尾音为清音
                                    for (; start <= endFrame; start++)
                                    {
                                        // Both halves voiceless: only negative values are lifted
                                        // to 0.
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], 0);
                                    }
                                }
                                else
                                {
                                    //尾音为浊音
                                    float pp = VSDXMFs[i].PP / 1000F * samplesPerSec / 512 - 1;
                                    // pp is PP as a frame minus one, for the same vssf offset; ps
                                    // is the ramp start, _lerp frames earlier.
                                    float _lerp = Lerp * samplesPerSec / 512;
                                    float ps = pp - _lerp;
                                    float maxCut = Mathf.Min(samplesPerSec / 2, Cut);
                                    // per is the rate over 1024, about 43.07 Hz at 44100. maxCut
                                    // is Cut capped at half the rate, which is the integer 22050
                                    // at 44100.
                                    float per = samplesPerSec / 1024F;
                                    float perCut = maxCut / per;
                                    for (; start < Math.Min(vssf.ZEnd.Count - 1, ps); start++)
                                    {
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], 0);
                                    }
                                    for (; start < Math.Min(vssf.ZEnd.Count - 1, pp); start++)
                                    {
                                        // The floor rises geometrically from per at ps to per *
                                        // perCut = maxCut at pp. With Cut 8000 at 44100, perCut is
                                        // about 185.7, and halfway the floor is about 587 Hz, the
                                        // geometric mean of 43 and 8000.
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], per * Mathf.Pow(perCut, (start - ps) / _lerp));
                                    }
                                    for (; start <= endFrame; start++)
                                    {
                                        // From PP to EP's frame the full cutoff applies.
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], maxCut);
                                    }
                                }
                            }
                            else
                            {
                                if (secondVoiceless)
                                {
                                    //尾音为清音
                                    float pp = VSDXMFs[i].PP / 1000F * samplesPerSec / 512 - 1;
                                    float _lerp = Lerp * samplesPerSec / 512;
                                    float pe = pp + _lerp;
                                    float maxCut = Mathf.Min(samplesPerSec / 2, Cut);
                                    float per = samplesPerSec / 1024F;
                                    float perCut = maxCut / per;
                                    for (; start < Math.Min(vssf.ZEnd.Count - 1, pp); start++)
                                    {
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], maxCut);
                                    }
                                    for (; start < Math.Min(vssf.ZEnd.Count - 1, pe); start++)
                                    {
                                        // Mirror of the ramp above: maxCut at pp falls
                                        // geometrically to per at pe, then 0 applies to the end.
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], per * Mathf.Pow(perCut, 1 - (start - pp) / _lerp));
                                    }
                                    for (; start <= endFrame; start++)
                                    {
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], 0);
                                    }
                                }
                                else
                                {
                                    //尾音为浊音
                                    float maxCut = Mathf.Min(samplesPerSec / 2, Cut);
                                    for (; start <= endFrame; start++)
                                    {
                                        // Both voiced: the cutoff applies over the whole region.
                                        vssf.ZEnd[start] = Mathf.Max(vssf.ZEnd[start], maxCut);
                                    }
                                }
                            }
                            // Each entry rereads and rewrites its vssf, so entries sharing one
                            // audio file build on each other's raised values.
                            vssf.Write(vssfPath);
                        }
                        else
                        {
                            // Reached when the mark order check fails.
                            InfoTemp += "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">第" + (i + 1) + "条标记" + temp.Symbol + "位置不合法！</color>\r\n";
                            ErrorCount += 2;
                            if (ErrorCount > maxError)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }


                    }
                }

            }
            // The success text appears only when no messages were gathered; vssf files of entries
            // without problems have been rewritten either way.
            Info.text = InfoTemp == "" ? "自动标记清浊完成！" : InfoTemp;
            Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
        }
        /// <summary>
        /// Sets every ZEnd value in each referenced vssf to 0 and writes it back, rather than
        /// restoring the values from before ChangeZEnd; entries without both files are skipped.
        /// </summary>
        public void ReZEnd()
        {
            if (VSDXMFs == null)
            {
                VSDXMFName.text = "<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">请先载入VSDXMF文件！</color>";
                return;
            }
            for (int i = 0; i < VSDXMFs.Count; i++)
            {
                VSDXMF temp = VSDXMFs[i];
                string path = FolderPath + "\\" + temp.FileName;
                if (File.Exists(path))
                {
                    string vssfPath = path.Substring(0, path.Length - 3) + "vssf";
                    if (File.Exists(vssfPath))
                    {
                        VSSF vssf = VSSF.Read(vssfPath);
                        for (int j = 0; j < vssf.ZEnd.Count; j++)
                        {
                            vssf.ZEnd[j] = 0;
                        }
                        vssf.Write(vssfPath);
                    }
                }
            }
            Info.text = "重置清浊标记完成！";
            Info.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Info.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Info.GetComponent<RectTransform>()));
        }

        /// <summary>
        /// Aborts the worker if one was started, so quitting mid-pack does not leave it running; an
        /// aborted run never sets IsSucceed.
        /// </summary>
        void OnApplicationQuit()
        {
            if (packThread != null)
            {
                packThread.Abort();
            }
        }
    }
}
