/*
 * Wraps one native ECI text-to-speech engine handle in a disposable object, and takes a single
 * lock around every call that touches the handle, after a disposed check. The eight voice
 * parameters of the active voice slot are mirrored in cached fields. Constructors and Reset fill
 * the cache from the engine, and setters write to the engine and the cache together and mark the
 * parameter as modified. Switching VoiceIndex copies a stored voice into the slot, re-applies the
 * marked values and refreshes the rest. Engine-level parameters, speaking state and errors are
 * read from the native side on each request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IBM.ECI
{
    /// <summary>
    /// 托管语音引擎类，封装 eciNew/eciDelete 等接口
    /// </summary>
    public class SpeechEngine : IDisposable
    {
        /// <summary>
        /// Native handle, non-zero from a successful constructor until Dispose; CheckDisposed
        /// treats zero the same as disposed.
        /// </summary>
        private IntPtr _hEngine = IntPtr.Zero;
        /// <summary>
        /// Set only inside the locked Dispose path, together with zeroing the handle, so a second
        /// Dispose or a later finalizer run does nothing.
        /// </summary>
        private bool _disposed = false;

        // 默认的有效语音槽索引（当前语音使用的槽）
        private const int ActiveVoiceSlot = 0;
        /// <summary>
        /// Index of the voice model last copied into the active slot. It is never read back from
        /// the engine, only changed by the VoiceIndex setter and Reset, so a first request for 0
        /// copies nothing.
        /// </summary>
        private int _voiceIndex = 0;            // 当前语音模型

        // 缓存的语音参数值（反映引擎内部的当前值）
        private int _speed;
        private int _volume;
        private int _pitchBaseline;
        private int _pitchFluctuation;
        private int _roughness;
        private int _breathiness;
        private int _gender;
        private int _headSize;

        /// <summary>
        /// Guards the handle, the cached voice values and the modified set. The private helpers
        /// take no lock and are called only from constructors or from members already holding it.
        /// </summary>
        private readonly object _syncRoot = new object();

        // 已修改的语音参数集合，仅当用户显式修改过某项参数后才加入
        private readonly HashSet<ECIVoiceParam> _modifiedVoiceParams = new HashSet<ECIVoiceParam>();

        /// <summary>
        /// 创建语音引擎，使用默认语言
        /// </summary>
        public SpeechEngine()
        {
            // A zero handle means creation failed, so the constructor throws; if the finalizer
            // later runs it finds a zero handle and skips the native calls.
            _hEngine = NativeMethods.eciNew();
            if (_hEngine == IntPtr.Zero)
                throw new InvalidOperationException("无法创建 ECI 语音引擎。");
            _voiceIndex = ActiveVoiceSlot;
            // The cache must be filled before any getter runs, since the voice getters return
            // cached fields without asking the engine.
            LoadAllVoiceParametersFromEngine();   // 加载引擎当前所有参数到缓存
        }

        /// <summary>
        /// 创建语音引擎，指定语言
        /// </summary>
        public SpeechEngine(ECILanguageDialect language)
        {
            // Same as the default constructor, except the dialect enum is passed to the engine as
            // its integer value.
            _hEngine = NativeMethods.eciNewEx((int)language);
            if (_hEngine == IntPtr.Zero)
                throw new InvalidOperationException("无法创建 ECI 语音引擎。");
            _voiceIndex = ActiveVoiceSlot;
            LoadAllVoiceParametersFromEngine();   // 加载引擎当前所有参数到缓存
        }

        /// <summary>
        /// Releases the native engine if Dispose was never called.
        /// </summary>
        ~SpeechEngine()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once the handle is released, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so both paths do the same work. Stopping before
        /// deleting ends any speech still running on the handle, and zeroing the handle makes every
        /// later CheckDisposed throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_syncRoot)
            {
                if (!_disposed && _hEngine != IntPtr.Zero)
                {
                    NativeMethods.eciStop(_hEngine);
                    NativeMethods.eciDelete(_hEngine);
                    _hEngine = IntPtr.Zero;
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Called first inside each locked public member, so no native call is made with a deleted
        /// or zero handle.
        /// </summary>
        private void CheckDisposed()
        {
            if (_disposed || _hEngine == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(SpeechEngine));
        }

        /// <summary>
        /// 从引擎主动读取所有语音参数，填充缓存变量
        /// </summary>
        private void LoadAllVoiceParametersFromEngine()
        {
            // Reads all eight parameters of the active slot straight from the engine; used after
            // creation and after a successful Reset, when nothing is marked modified.
            _speed = GetVoiceParamInternal(ECIVoiceParam.eciSpeed);
            _volume = GetVoiceParamInternal(ECIVoiceParam.eciVolume);
            _pitchBaseline = GetVoiceParamInternal(ECIVoiceParam.eciPitchBaseline);
            _pitchFluctuation = GetVoiceParamInternal(ECIVoiceParam.eciPitchFluctuation);
            _roughness = GetVoiceParamInternal(ECIVoiceParam.eciRoughness);
            _breathiness = GetVoiceParamInternal(ECIVoiceParam.eciBreathiness);
            _gender = GetVoiceParamInternal(ECIVoiceParam.eciGender);
            _headSize = GetVoiceParamInternal(ECIVoiceParam.eciHeadSize);
        }

        /// <summary>
        /// 更新所有未被用户修改过的参数的缓存（表示继承引擎新默认值）
        /// </summary>
        private void UpdateUnmodifiedVoiceParameters()
        {
            // Only parameters never set by the user are refreshed. For example, after a voice
            // switch a Speed set to 70 stays 70 in the cache, while Volume takes whatever the
            // newly copied voice holds.
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciSpeed))
                _speed = GetVoiceParamInternal(ECIVoiceParam.eciSpeed);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciVolume))
                _volume = GetVoiceParamInternal(ECIVoiceParam.eciVolume);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciPitchBaseline))
                _pitchBaseline = GetVoiceParamInternal(ECIVoiceParam.eciPitchBaseline);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciPitchFluctuation))
                _pitchFluctuation = GetVoiceParamInternal(ECIVoiceParam.eciPitchFluctuation);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciRoughness))
                _roughness = GetVoiceParamInternal(ECIVoiceParam.eciRoughness);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciBreathiness))
                _breathiness = GetVoiceParamInternal(ECIVoiceParam.eciBreathiness);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciGender))
                _gender = GetVoiceParamInternal(ECIVoiceParam.eciGender);
            if (!_modifiedVoiceParams.Contains(ECIVoiceParam.eciHeadSize))
                _headSize = GetVoiceParamInternal(ECIVoiceParam.eciHeadSize);
        }

        /// <summary>
        /// 将用户修改过的参数应用到当前引擎中
        /// </summary>
        private void ApplyModifiedVoiceParameters()
        {
            // Pushes each marked parameter's cached value back into the active slot. The set is
            // only filled by SetVoiceParamInternal through the eight voice setters, and the switch
            // covers all eight.
            foreach (var param in _modifiedVoiceParams)
            {
                switch (param)
                {
                    case ECIVoiceParam.eciSpeed:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _speed);
                        break;
                    case ECIVoiceParam.eciVolume:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _volume);
                        break;
                    case ECIVoiceParam.eciPitchBaseline:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _pitchBaseline);
                        break;
                    case ECIVoiceParam.eciPitchFluctuation:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _pitchFluctuation);
                        break;
                    case ECIVoiceParam.eciRoughness:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _roughness);
                        break;
                    case ECIVoiceParam.eciBreathiness:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _breathiness);
                        break;
                    case ECIVoiceParam.eciGender:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _gender);
                        break;
                    case ECIVoiceParam.eciHeadSize:
                        NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, _headSize);
                        break;
                }
            }
        }

        /// <summary>
        /// 获取语音参数（直接从引擎读取，不读缓存）
        /// </summary>
        private int GetVoiceParamInternal(ECIVoiceParam param)
        {
            // Always reads the active slot, not the slot VoiceIndex names, because the selected
            // voice has been copied into the active slot.
            return NativeMethods.eciGetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param);
        }

        /// <summary>
        /// 设置语音参数，同时更新缓存并记录该参数已被修改
        /// </summary>
        private void SetVoiceParamInternal(ECIVoiceParam param, int value)
        {
            // The engine is written first; the cache then takes the requested value and the
            // parameter is marked, so later voice switches re-apply it.
            NativeMethods.eciSetVoiceParam(_hEngine, ActiveVoiceSlot, (int)param, value);
            // 更新缓存
            switch (param)
            {
                case ECIVoiceParam.eciSpeed: _speed = value; break;
                case ECIVoiceParam.eciVolume: _volume = value; break;
                case ECIVoiceParam.eciPitchBaseline: _pitchBaseline = value; break;
                case ECIVoiceParam.eciPitchFluctuation: _pitchFluctuation = value; break;
                case ECIVoiceParam.eciRoughness: _roughness = value; break;
                case ECIVoiceParam.eciBreathiness: _breathiness = value; break;
                case ECIVoiceParam.eciGender: _gender = value; break;
                case ECIVoiceParam.eciHeadSize: _headSize = value; break;
            }
            // The mark lasts until a successful Reset; the HashSet keeps repeated sets of the same
            // parameter to one entry.
            _modifiedVoiceParams.Add(param);
        }

        #region 语音控制

        /// <summary>
        /// 朗读文本（同步阻塞）
        /// </summary>
        public bool Speak(string text)
        {
            // eciSynchronize is called while the lock is held, so every other member, Stop
            // included, waits until it returns.
            lock (_syncRoot)
            {
                CheckDisposed();
                // Null or empty text returns false without touching the engine input.
                if (string.IsNullOrEmpty(text))
                    return false;

                // Clearing first drops any text left from an earlier call, so only this text is
                // synthesized.
                NativeMethods.eciClearInput(_hEngine);
                if (NativeMethods.eciAddText(_hEngine, text) == 0)
                    return false;
                if (NativeMethods.eciSynthesize(_hEngine) == 0)
                    return false;

                // True only if adding, synthesizing and synchronizing all returned non-zero.
                return NativeMethods.eciSynchronize(_hEngine) != 0;
            }
        }

        /// <summary>
        /// 朗读文本（异步非阻塞）
        /// </summary>
        public async Task<bool> SpeakAsync(string text)
        {
            // Queues text the same way as Speak, but the lock is released once synthesis starts,
            // so Stop, Pause and the other members can run while speech plays.
            lock (_syncRoot)
            {
                CheckDisposed();
                if (string.IsNullOrEmpty(text))
                    return false;

                NativeMethods.eciClearInput(_hEngine);
                if (NativeMethods.eciAddText(_hEngine, text) == 0)
                    return false;
                if (NativeMethods.eciSynthesize(_hEngine) == 0)
                    return false;
            }

            // Polls every 50 ms, taking the lock only for each check. If the engine is disposed
            // during the wait, CheckDisposed throws and the task faults with
            // ObjectDisposedException.
            while (true)
            {
                bool speaking;
                lock (_syncRoot)
                {
                    CheckDisposed();
                    speaking = NativeMethods.eciSpeaking(_hEngine) != 0;
                }
                if (!speaking)
                    break;
                // Resuming on any thread is fine here, because every engine access below takes the
                // lock again.
                await Task.Delay(50).ConfigureAwait(false);
            }

            lock (_syncRoot)
            {
                CheckDisposed();
                // Success means the engine reports status 0 after speaking has ended, the same
                // status LastError returns.
                return NativeMethods.eciProgStatus(_hEngine) == 0;
            }
        }

        /// <summary>
        /// 立即停止朗读
        /// </summary>
        public bool Stop()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                return NativeMethods.eciStop(_hEngine) != 0;
            }
        }

        /// <summary>
        /// 暂停或恢复朗读
        /// </summary>
        public bool Pause(bool pause)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // Passed as 1 to pause and 0 to resume.
                return NativeMethods.eciPause(_hEngine, pause ? 1 : 0) != 0;
            }
        }

        /// <summary>
        /// 检查是否正在朗读
        /// </summary>
        public bool IsSpeaking
        {
            get
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    // Asks the engine each time; no speaking state is cached.
                    return NativeMethods.eciSpeaking(_hEngine) != 0;
                }
            }
        }

        /// <summary>
        /// 重置引擎到初始状态，并清除所有用户修改标记
        /// </summary>
        public bool Reset()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // Only a successful reset clears the modified marks and reloads the cache; on
                // failure both stay as they were.
                bool result = NativeMethods.eciReset(_hEngine) != 0;
                if (result)
                {
                    // The tracked index goes back to the value the constructors set.
                    _voiceIndex = ActiveVoiceSlot;
                    _modifiedVoiceParams.Clear();
                    LoadAllVoiceParametersFromEngine(); // 重载所有参数到缓存
                }
                return result;
            }
        }

        /// <summary>
        /// 清空输入队列
        /// </summary>
        public void ClearInput()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                NativeMethods.eciClearInput(_hEngine);
            }
        }

        #endregion

        #region 语音参数

        /// <summary>
        /// 语速 —— 属性
        /// </summary>
        public int Speed
        {
            // Getters return the cached value and skip CheckDisposed, so after Dispose they give
            // the last known value instead of throwing; setters do check.
            get { lock (_syncRoot) { return _speed; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    // Writes the engine and the cache, and marks Speed so the value survives a
                    // later VoiceIndex change.
                    SetVoiceParamInternal(ECIVoiceParam.eciSpeed, value);
                }
            }
        }

        /// <summary>
        /// 音量 —— 属性
        /// </summary>
        public int Volume
        {
            get { lock (_syncRoot) { return _volume; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciVolume, value);
                }
            }
        }

        /// <summary>
        /// 语音基准音高
        /// </summary>
        public int PitchBaseline
        {
            get { lock (_syncRoot) { return _pitchBaseline; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciPitchBaseline, value);
                }
            }
        }

        /// <summary>
        /// 音高波动（颤音强度）
        /// </summary>
        public int PitchFluctuation
        {
            get { lock (_syncRoot) { return _pitchFluctuation; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciPitchFluctuation, value);
                }
            }
        }

        /// <summary>
        /// 沙哑度
        /// </summary>
        public int Roughness
        {
            get { lock (_syncRoot) { return _roughness; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciRoughness, value);
                }
            }
        }

        /// <summary>
        /// 气声度
        /// </summary>
        public int Breathiness
        {
            get { lock (_syncRoot) { return _breathiness; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciBreathiness, value);
                }
            }
        }

        /// <summary>
        /// 性别
        /// </summary>
        public int Gender
        {
            get { lock (_syncRoot) { return _gender; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciGender, value);
                }
            }
        }

        /// <summary>
        /// 头部大小
        /// </summary>
        public int HeadSize
        {
            get { lock (_syncRoot) { return _headSize; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    SetVoiceParamInternal(ECIVoiceParam.eciHeadSize, value);
                }
            }
        }

        /// <summary>
        /// 当前语音模型 (0到15)
        /// </summary>
        public int VoiceIndex
        {
            get { lock (_syncRoot) { return _voiceIndex; } }
            set
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    // Only 0 through 15 are accepted; anything else throws before the engine is
                    // touched.
                    if (value < 0 || value >= 16)
                        throw new ArgumentOutOfRangeException(nameof(value));
                    // Setting the current index again does nothing. Otherwise the copy must come
                    // first, because it overwrites the slot's parameters, and the marked values
                    // are then written back over it.
                    if (value != _voiceIndex)
                    {
                        // ① 复制模型到激活槽
                        NativeMethods.eciCopyVoice(_hEngine, value, ActiveVoiceSlot);
                        // ② 将用户修改过的参数重新应用到引擎中
                        ApplyModifiedVoiceParameters();
                        // ③ 刷新未修改参数的缓存（继承新模型的默认值）
                        UpdateUnmodifiedVoiceParameters();
                        // Recorded only after the copy, re-apply and refresh, all under the same
                        // lock.
                        _voiceIndex = value;
                    }
                }
            }
        }

        /// <summary>
        /// 合成模式
        /// </summary>
        public int SynthMode
        {
            // Engine-level parameters are not cached; each get or set is one locked call through
            // GetEngineParam or SetEngineParam, which throw once disposed.
            get { return GetEngineParam(ECIParam.eciSynthMode); }
            set { SetEngineParam(ECIParam.eciSynthMode, value); }
        }

        /// <summary>
        /// 输入类型
        /// </summary>
        public int InputType
        {
            get { return GetEngineParam(ECIParam.eciInputType); }
            set { SetEngineParam(ECIParam.eciInputType, value); }
        }

        /// <summary>
        /// 采样率
        /// </summary>
        public int SampleRate
        {
            get { return GetEngineParam(ECIParam.eciSampleRate); }
            set { SetEngineParam(ECIParam.eciSampleRate, value); }
        }

        /// <summary>
        /// 是否返回音素索引
        /// </summary>
        public bool WantPhonemeIndices
        {
            // Any non-zero engine value reads as true, and true is written as 1.
            get { return GetEngineParam(ECIParam.eciWantPhonemeIndices) != 0; }
            set { SetEngineParam(ECIParam.eciWantPhonemeIndices, value ? 1 : 0); }
        }

        /// <summary>
        /// 是否应返回单词索引
        /// </summary>
        public bool WantWordIndex
        {
            get { return GetEngineParam(ECIParam.eciWantWordIndex) != 0; }
            set { SetEngineParam(ECIParam.eciWantWordIndex, value ? 1 : 0); }
        }

        /// <summary>
        /// 获取或设置语言方言
        /// </summary>
        public ECILanguageDialect LanguageDialect
        {
            // The raw integer from the engine is cast straight to the enum.
            get { return (ECILanguageDialect)GetEngineParam(ECIParam.eciLanguageDialect); }
            set { SetEngineParam(ECIParam.eciLanguageDialect, (int)value); }
        }

        #endregion

        #region 引擎参数读写

        public int GetEngineParam(ECIParam param)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // The enum goes to the engine as its integer value, and the engine's answer is
                // returned unchanged.
                return NativeMethods.eciGetParam(_hEngine, (int)param);
            }
        }

        public void SetEngineParam(ECIParam param, int value)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                NativeMethods.eciSetParam(_hEngine, (int)param, value);
            }
        }

        #endregion

        #region 错误处理

        /// <summary>
        /// 获取最后一次错误状态码 (0=无错误)
        /// </summary>
        public int LastError
        {
            get
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    // Reads the status live from the engine; SpeakAsync uses the same call and
                    // treats 0 as success.
                    return NativeMethods.eciProgStatus(_hEngine);
                }
            }
        }

        /// <summary>
        /// 获取错误描述
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                lock (_syncRoot)
                {
                    CheckDisposed();
                    // The native call writes an ANSI string into this unmanaged buffer. It is
                    // copied into a managed string before the finally frees it, so the returned
                    // string does not depend on the freed memory.
                    IntPtr buf = Marshal.AllocHGlobal(1024);
                    try
                    {
                        NativeMethods.eciErrorMessage(_hEngine, buf);
                        return Marshal.PtrToStringAnsi(buf);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buf);
                    }
                }
            }
        }

        /// <summary>
        /// 清除错误状态
        /// </summary>
        public void ClearErrors()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                NativeMethods.eciClearErrors(_hEngine);
            }
        }

        #endregion

        #region 其他

        /// <summary>
        /// 获取 ECI 版本字符串
        /// </summary>
        public static string Version
        {
            get
            {
                // Static and lock-free because no engine handle is used; it follows the same
                // allocate, copy and free pattern as ErrorMessage.
                IntPtr buf = Marshal.AllocHGlobal(256);
                try
                {
                    NativeMethods.eciVersion(buf);
                    return Marshal.PtrToStringAnsi(buf);
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        }

        /// <summary>
        /// 获取所有可用语音名称
        /// </summary>
        public string[] GetVoiceNames()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // One buffer is reused for every index, and each name is copied out before the
                // next call overwrites it.
                List<string> names = new List<string>(7);
                IntPtr buf = Marshal.AllocHGlobal(31);
                try
                {
                    // Indexes 1 through 7 are queried in order, and the loop stops at the first
                    // zero return. For example, if index 3 fails, only the names for 1 and 2 are
                    // returned, even if later indexes exist.
                    for (int i = 1; i < 8; i++)
                    {
                        if (NativeMethods.eciGetVoiceName(_hEngine, i, buf) == 0)
                            break;
                        names.Add(Marshal.PtrToStringAnsi(buf));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
                return names.ToArray();
            }
        }

        /// <summary>
        /// 获取指定模型的语音名
        /// </summary>
        public string GetVoiceOfIndex(int i)
        {
            // Starts at zero so the finally can pass it to FreeHGlobal, which ignores a zero
            // pointer, even when CheckDisposed throws before allocation.
            IntPtr buf = IntPtr.Zero;
            lock (_syncRoot)
            {
                try
                {
                    CheckDisposed();
                    buf = Marshal.AllocHGlobal(31);
                    // A zero native return gives null rather than an exception; a found name is
                    // copied before the finally frees the buffer.
                    if (NativeMethods.eciGetVoiceName(_hEngine, i, buf) != 0)
                        return Marshal.PtrToStringAnsi(buf);
                    return null;
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        }

        /// <summary>
        /// 用当前引擎参数合成预设短语，用于测试
        /// </summary>
        public bool TestPhrase()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // True when the engine returns non-zero for its test phrase.
                return NativeMethods.eciTestPhrase(_hEngine) != 0;
            }
        }

        /// <summary>
        /// 设置输出设备（手动指定）
        /// </summary>
        public bool SetOutputDevice(int deviceNumber)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // The device number is passed through unchanged, and a non-zero native return
                // becomes true.
                return NativeMethods.eciSetOutputDevice(_hEngine, deviceNumber) != 0;
            }
        }

        /// <summary>
        /// 设置输出文件
        /// </summary>
        public bool SetOutputFile(string filename)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // Non-zero from the engine becomes true; the name is marshalled by the interop
                // declaration.
                return NativeMethods.eciSetOutputFilename(_hEngine, filename) != 0;
            }
        }

        /// <summary>
        /// 注册回调函数（低级方式）
        /// </summary>
        public void RegisterCallback(ECICallbackDelegate callback, IntPtr userData = default)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // This class stores no reference to the delegate, so the caller must keep it
                // reachable for as long as native code may invoke it.
                NativeMethods.eciRegisterCallback(_hEngine, callback, userData);
            }
        }

        #endregion
    }
}
