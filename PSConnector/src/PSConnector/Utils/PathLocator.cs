/*
 * Turns a path whose segments may be keywords into a real path, and from the same scan derives a
 * root path and a base path. The caller sets the path and two keyword tables through properties.
 * Each setter, the constructor and both tidy-up methods then rerun UpdatePathChunks, so the
 * derived paths are recomputed after every change. UpdatePathChunks splits the path into chunks
 * and keeps the first chunk as the starting point. It then walks the remaining chunks, replacing
 * each keyword chunk with its table value. All reads and writes of the shared fields in these
 * methods lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PSConnector.Utils
{
    /// <summary>
    /// 路径定位器，将安装目录定位为起点的程序使用的路径扩展为真实路径.
    /// </summary>
    public class PathLocator
    {
        #region 公共属性

        /// <summary>
        /// 关键字字段列表
        /// </summary>
        public Dictionary<string, string> BaseKeywords
        {
            get { return _baseKeywords; }
            set
            {
                // A null value is ignored, but the paths are still recomputed; the assignment and
                // the recompute run in two separate lock sections.
                lock (this)
                {
                    if (value != null)
                    {
                        _baseKeywords = value;
                    }
                }
                UpdatePathChunks();
            }
        }

        /// <summary>
        /// 额外添加的关键字字段列表
        /// </summary>
        public Dictionary<string, string> AddKeywords
        {
            get { return _addKeywords; }
            set
            {
                // Follows the same rule as BaseKeywords: a null value leaves the current table in
                // place and only triggers a recompute.
                lock (this)
                {
                    if (value != null)
                    {
                        _addKeywords = value;
                    }
                }
                UpdatePathChunks();
            }
        }

        /// <summary>
        /// 原始路径
        /// </summary>
        public string OriginalPath
        {
            get { return _originalPath; }
            set
            {
                // A null or empty path is stored, but then UpdatePathChunks only clears RootPath
                // and leaves RealPath and BasePath as they were.
                lock (this)
                {
                    _originalPath = value;
                }
                UpdatePathChunks();
            }
        }

        /// <summary>
        /// 根路径
        /// </summary>
        public string RootPath
        {
            get { return _rootPath; }
        }

        /// <summary>
        /// 真实路径
        /// </summary>
        public string RealPath
        {
            get { return _realPath; }
        }

        /// <summary>
        /// 基目录
        /// </summary>
        public string BasePath
        {
            get { return _basePath; }
        }
        #endregion

        #region 构造方法
        /// <summary>
        /// 初始化 PSConnector.Utils.PathLocator 类的新实例
        /// </summary>
        public PathLocator()
        {
            // With the default empty path, this call only clears RootPath.
            UpdatePathChunks();
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 更新路径区块
        /// </summary>
        public void UpdatePathChunks()
        {
            lock (this)
            {
                // RootPath is cleared on every run, even when there is no path to scan.
                _rootPath = string.Empty;

                if (!String.IsNullOrEmpty(_originalPath))
                {
                    _realPathChunks.Clear();
                    // Splitting on both separators means "C:\App/Data" gives "C:", "App", "Data";
                    // repeated separators produce empty chunks.
                    _realPathChunks.AddRange(_originalPath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

                    if (_realPathChunks.Count > 0)
                    {
                        // A drive chunk such as "C:" becomes "C:\", because Path.Combine("C:",
                        // "App") would give the drive-relative "C:App".
                        if (_realPathChunks[0].EndsWith(Path.VolumeSeparatorChar.ToString()))
                        {
                            _realPathChunks[0] += Path.DirectorySeparatorChar;
                        }
                        // "/data" splits into "" and "data": the empty first chunk is the root, so
                        // the paths stay rooted.
                        else if (_realPathChunks[0].Length == 0)
                        {
                            _realPathChunks[0] = Path.DirectorySeparatorChar.ToString();
                        }
                    }

                    _realPath = _originalPath;

                    string val;

                    if (_realPathChunks.Count > 0)
                    {
                        _realPath = _realPathChunks[0];
                        _basePath = _realPath;
                        bool isBase = true;
                        bool isRoot = true;
                        _rootPath = _realPathChunks[0];

                        // Worked example: with base {"$DATA": "Data"}, "C:\App\$DATA\logs" gives
                        // RealPath "C:\App\Data\logs", BasePath the same and RootPath "C:\App".
                        // Once that value is emptied, RealPath keeps "$DATA" literally and
                        // BasePath stops at "C:\App".
                        for (int i = 1; i < _realPathChunks.Count; i++)
                        {
                            // BaseKeywords is checked first; if it holds the chunk, even with an
                            // empty value, AddKeywords is not consulted. The default tables
                            // compare keys ignoring case.
                            if (_baseKeywords.TryGetValue(_realPathChunks[i], out val) || _addKeywords.TryGetValue(_realPathChunks[i], out val))
                            {
                                // The root path ends at the first keyword chunk, whether or not
                                // that keyword has a value.
                                isRoot = false;

                                if (!string.IsNullOrEmpty(val))
                                {
                                    // If val is itself rooted, Path.Combine discards everything
                                    // built so far and starts from val.
                                    _realPath = Path.Combine(_realPath, val);

                                    if (isBase)
                                    {
                                        _basePath = Path.Combine(_basePath, val);
                                    }

                                }
                                else
                                {
                                    _realPath = Path.Combine(_realPath, _realPathChunks[i]);
                                    // A keyword with an empty value ends the base path; later
                                    // chunks still go into RealPath.
                                    isBase = false;
                                }

                            }
                            else
                            {
                                if (isRoot)
                                {
                                    _rootPath = Path.Combine(_rootPath, _realPathChunks[i]);
                                }

                                _realPath = Path.Combine(_realPath, _realPathChunks[i]);

                                if (isBase)
                                {
                                    _basePath = Path.Combine(_basePath, _realPathChunks[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        _basePath = _realPath;
                    }
                }
            }
        }

        /// <summary>
        /// 使基础关键字数据全部无效化
        /// </summary>
        public void TidyUpBaseKeywords()
        {
            lock (this)
            {
                if (_baseKeywords != null && _baseKeywords.Count > 0)
                {
                    // The keys are copied first because assigning through the indexer while
                    // enumerating Keys can make the enumerator throw.
                    string[] keys = new string[_baseKeywords.Count];
                    _baseKeywords.Keys.CopyTo(keys, 0);

                    foreach (string k in keys)
                    {
                        // The keys stay in the table, so these chunks still count as keywords, and
                        // their empty values make UpdatePathChunks keep them literally and cut
                        // BasePath there.
                        _baseKeywords[k] = string.Empty;
                    }
                }
            }
            UpdatePathChunks();
        }

        /// <summary>
        /// 使额外添加的关键字无效化
        /// </summary>
        public void TidyUpAddKeywords()
        {
            lock (this)
            {
                if (_addKeywords != null && _addKeywords.Count > 0)
                {
                    // Uses the same copy-then-empty approach as TidyUpBaseKeywords, applied to the
                    // added keywords.
                    string[] keys = new string[_addKeywords.Count];
                    _addKeywords.Keys.CopyTo(keys, 0);

                    foreach (string k in keys)
                    {
                        _addKeywords[k] = string.Empty;
                    }
                }
            }
            UpdatePathChunks();
        }

        #endregion

        #region 私有字段

        /// <summary>
        /// 字段列表
        /// </summary>
        protected List<string> _realPathChunks = new List<string>();

        /// <summary>
        /// 基础关键字列表
        /// </summary>
        protected Dictionary<string, string> _baseKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 额外的关键字列表
        /// </summary>
        protected Dictionary<string, string> _addKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 原始路径
        /// </summary>
        protected string _originalPath = String.Empty;

        /// <summary>
        /// 根路径
        /// </summary>
        protected string _rootPath = String.Empty;

        /// <summary>
        /// 真实路径
        /// </summary>
        protected string _realPath = String.Empty;

        /// <summary>
        /// 基目录
        /// </summary>
        protected string _basePath = String.Empty;

        #endregion
    }
}
