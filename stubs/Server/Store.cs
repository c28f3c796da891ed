// Stands in for the backend server's storage: what it serves is read from the data folder (forms,
// lists, form media, packages, offline map zips, axes, list features, elevation grid), and what
// the app sends (devices, users, records, files, messages, report requests) is kept in memory and
// written to the store folder (<data folder>/store unless SELVEDEX_SERVER_STORE names another).
// The README gives the layout.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Tools.Files;

namespace Selvedex.Server
{
    /// <summary>
    /// The device and user that a bearer token names.
    /// </summary>
    public class Caller
    {
        public string DeviceUid { get; set; }
        public Guid UserId { get; set; }
    }

    public class Store
    {
        /// <summary>
        /// The status of every registered device: an activation request waiting for an
        /// administrator (the app shows "request sent" for it). Nothing here sets an approved one.
        /// </summary>
        public const AuthorizationStatus Pending = AuthorizationStatus.NotDefined;

        public static readonly JsonSerializerOptions Json = CreateJsonOptions();

        public string DataDir { get; }
        private readonly string _storeDir;
        private readonly object _lock = new object();
        private readonly byte[] _tokenKey;
        private readonly Dictionary<Guid, SelvedexObjectModel> _records = new Dictionary<Guid, SelvedexObjectModel>();
        private readonly Dictionary<Guid, Guid> _recordPackages = new Dictionary<Guid, Guid>();
        private readonly Dictionary<string, DeviceModel> _devices;
        private readonly Dictionary<Guid, UserModel> _users;
        private readonly Dictionary<string, DateTimeOffset> _missingSince = new Dictionary<string, DateTimeOffset>();
        private DateTimeOffset _lastStamp = DateTimeOffset.MinValue;

        /// <summary>
        /// The options that Refit's System.Text.Json serializer uses in the app (camelCase names,
        /// enums as camelCase names or numbers), so both sides read what the other writes.
        /// </summary>
        public static JsonSerializerOptions CreateJsonOptions(JsonSerializerOptions options = null)
        {
            var refit = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();
            options ??= new JsonSerializerOptions(JsonSerializerDefaults.Web);
            options.PropertyNamingPolicy = refit.PropertyNamingPolicy;
            options.PropertyNameCaseInsensitive = true;
            options.NumberHandling = refit.NumberHandling;
            foreach (var converter in refit.Converters)
                options.Converters.Add(converter);
            return options;
        }

        public Store(string dataDir, string storeDir = null)
        {
            DataDir = Path.GetFullPath(dataDir);
            _storeDir = Path.GetFullPath(storeDir ?? Path.Combine(DataDir, "store"));
            Directory.CreateDirectory(_storeDir);

            var keyFile = Path.Combine(_storeDir, "token.key");
            if (!File.Exists(keyFile))
                File.WriteAllBytes(keyFile, RandomNumberGenerator.GetBytes(32));
            _tokenKey = File.ReadAllBytes(keyFile);

            _devices = ReadJson<Dictionary<string, DeviceModel>>(Path.Combine(_storeDir, "devices.json")) ?? new Dictionary<string, DeviceModel>();
            _users = ReadJson<Dictionary<Guid, UserModel>>(Path.Combine(_storeDir, "users.json")) ?? new Dictionary<Guid, UserModel>();

            // The packages' records first, then the stored ones, which are later versions.
            foreach (var package in GetPackages())
            {
                var file = Path.Combine(DataDir, "packages", package.Id.ToString(), "objects.json");
                foreach (var record in ReadJson<List<SelvedexObjectModel>>(file) ?? new List<SelvedexObjectModel>())
                {
                    record.ServerChangeDateOffset ??= File.GetLastWriteTimeUtc(file);
                    _records[record.Id] = record;
                    _recordPackages[record.Id] = package.Id;
                }
            }
            foreach (var file in Files(Path.Combine(_storeDir, "records"), "*.json"))
            {
                var record = ReadJson<SelvedexObjectModel>(file);
                _records[record.Id] = record;
                if (record.ServerChangeDateOffset > _lastStamp)
                    _lastStamp = record.ServerChangeDateOffset.Value;
            }
        }

        #region Files

        public static T ReadJson<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;
        }

        private static void WriteJson(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(value, Json));
        }

        private static IEnumerable<string> Files(string folder, string pattern)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// A path inside the data folder, or null when the name would leave it.
        /// </summary>
        public string DataPath(params string[] parts)
        {
            var path = Path.GetFullPath(Path.Combine(new[] { DataDir }.Concat(parts).ToArray()));
            return path.StartsWith(DataDir + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
        }

        /// <summary>
        /// Keeps what the app sent (a support message, a report request, a registration request)
        /// as one JSON file in store/&lt;kind&gt;.
        /// </summary>
        public void Record(string kind, Caller caller, object content)
        {
            var now = DateTimeOffset.UtcNow;
            WriteJson(Path.Combine(_storeDir, kind, $"{now:yyyyMMddHHmmssfff}_{Guid.NewGuid():N}.json"),
                new { date = now, deviceUid = caller.DeviceUid, userId = caller.UserId, content });
        }

        /// <summary>
        /// A new server change date, later than every one given before.
        /// </summary>
        public DateTimeOffset Stamp()
        {
            lock (_lock)
            {
                var now = DateTimeOffset.UtcNow;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
                _lastStamp = now > _lastStamp ? now : _lastStamp.AddMilliseconds(1);
                return _lastStamp;
            }
        }

        #endregion

        #region Tokens

        public TokenResponse IssueToken(string deviceUid, Guid userId)
        {
            var expiration = DateTimeOffset.UtcNow.AddHours(12);
            var body = Base64Url.EncodeToString(Encoding.UTF8.GetBytes($"{deviceUid}|{userId}|{expiration.ToUnixTimeSeconds()}"));
            return new TokenResponse(body + "." + Sign(body), expiration);
        }

        /// <summary>
        /// The caller that a token names, or null when the token is missing, altered or expired.
        /// </summary>
        public Caller ReadToken(string token)
        {
            var dot = token?.LastIndexOf('.') ?? -1;
            if (dot < 0 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(token.Substring(0, dot))), Encoding.ASCII.GetBytes(token.Substring(dot + 1))))
                return null;

            var parts = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(token.AsSpan(0, dot))).Split('|');
            var expiration = DateTimeOffset.FromUnixTimeSeconds(long.Parse(parts[^1]));
            if (expiration < DateTimeOffset.UtcNow)
                return null;
            return new Caller { DeviceUid = string.Join("|", parts[..^2]), UserId = Guid.Parse(parts[^2]) };
        }

        private string Sign(string body)
        {
            using var hmac = new HMACSHA256(_tokenKey);
            return Base64Url.EncodeToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
        }

        #endregion

        #region Devices and users

        /// <summary>
        /// The user a device is linked to, or the one the token request names when the device is
        /// not registered.
        /// </summary>
        public Guid TokenUser(string deviceUid, Guid requestedUserId)
        {
            lock (_lock)
                return _devices.TryGetValue(deviceUid, out var device) ? device.UserId : requestedUserId;
        }

        /// <summary>
        /// The device as the server holds it, with the map layers of the data folder; a device that
        /// never registered comes back with an empty id and an undefined status.
        /// </summary>
        public DeviceModel GetDevice(Caller caller)
        {
            lock (_lock)
            {
                var device = _devices.TryGetValue(caller.DeviceUid, out var known)
                    ? Copy(known)
                    : new DeviceModel { Id = Guid.Empty, UniqueDeviceIdentifier = caller.DeviceUid, UserId = caller.UserId, Status = AuthorizationStatus.Undefined };
                if (device.UserId != Guid.Empty && _users.TryGetValue(device.UserId, out var user))
                    device.User = Copy(user);
                device.MapLayers = GetMapLayers();
                return device;
            }
        }

        /// <summary>
        /// Records a registration request: the user is found by mail or created, the device is
        /// linked to it unless it already belongs to a user with another mail, and it stays an
        /// activation request waiting for approval.
        /// </summary>
        public RegistrationResult Register(Caller caller, RegistrationRequest request, out List<string> otherDevices)
        {
            lock (_lock)
            {
                var now = DateTimeOffset.UtcNow;
                var user = _users.Values.FirstOrDefault(u => string.Equals(u.Mail, request.Mail, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    user = new UserModel { Mail = request.Mail, CreateDateOffset = now };
                    _users[user.Id] = user;
                }
                user.Name = request.Name;
                user.Phone = request.PhoneNumber;
                user.ChangeDateOffset = now;

                if (!_devices.TryGetValue(caller.DeviceUid, out var device))
                {
                    device = new DeviceModel { UniqueDeviceIdentifier = caller.DeviceUid, CreateDateOffset = now };
                    _devices[caller.DeviceUid] = device;
                }
                var mailChangeRefused = device.UserId != Guid.Empty && device.UserId != user.Id && _users.ContainsKey(device.UserId);
                if (!mailChangeRefused)
                    device.UserId = user.Id;
                device.Status = Pending;
                device.AppCenterInstallId = request.AppCenterInstallId;
                device.ChangeDateOffset = now;
                SaveDevicesAndUsers();

                otherDevices = DevicesOf(device.UserId).Where(d => d != caller.DeviceUid).ToList();
                return new RegistrationResult
                {
                    UpdatedDevice = GetDevice(caller),
                    ActivationCodeStatus = ActivationCodeStatus.ApprovalInProgress,
                    MailChangeRefused = mailChangeRefused,
                    Token = IssueToken(caller.DeviceUid, device.UserId),
                };
            }
        }

        /// <summary>
        /// Links the device to the user with this mail (found or created); the device stays an
        /// activation request. False when the mail is not valid.
        /// </summary>
        public bool SwitchUser(Caller caller, string mail)
        {
            if (string.IsNullOrEmpty(mail) || !RegistrationRequest.IsValidMail(mail))
                return false;
            lock (_lock)
            {
                var user = _users.Values.FirstOrDefault(u => string.Equals(u.Mail, mail, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    user = new UserModel { Mail = mail };
                    _users[user.Id] = user;
                }
                if (!_devices.TryGetValue(caller.DeviceUid, out var device))
                {
                    device = new DeviceModel { UniqueDeviceIdentifier = caller.DeviceUid };
                    _devices[caller.DeviceUid] = device;
                }
                device.UserId = user.Id;
                device.Status = Pending;
                device.ChangeDateOffset = DateTimeOffset.UtcNow;
                SaveDevicesAndUsers();
                return true;
            }
        }

        /// <summary>
        /// Unlinks the device from its user; false when it was not linked.
        /// </summary>
        public bool Detach(Caller caller)
        {
            lock (_lock)
            {
                if (!_devices.TryGetValue(caller.DeviceUid, out var device) || device.UserId == Guid.Empty)
                    return false;
                device.UserId = Guid.Empty;
                device.Status = AuthorizationStatus.NotLinked;
                device.ChangeDateOffset = DateTimeOffset.UtcNow;
                SaveDevicesAndUsers();
                return true;
            }
        }

        /// <summary>
        /// Deletes the caller's user and unlinks its devices; returns the devices that were linked.
        /// </summary>
        public List<string> DeleteUser(Caller caller)
        {
            lock (_lock)
            {
                var userId = TokenUser(caller.DeviceUid, caller.UserId);
                var devices = DevicesOf(userId);
                foreach (var uid in devices)
                {
                    _devices[uid].UserId = Guid.Empty;
                    _devices[uid].Status = AuthorizationStatus.NotLinked;
                }
                _users.Remove(userId);
                SaveDevicesAndUsers();
                return devices;
            }
        }

        private List<string> DevicesOf(Guid userId)
        {
            return userId == Guid.Empty ? new List<string>() : _devices.Where(d => d.Value.UserId == userId).Select(d => d.Key).ToList();
        }

        private void SaveDevicesAndUsers()
        {
            WriteJson(Path.Combine(_storeDir, "devices.json"), _devices);
            WriteJson(Path.Combine(_storeDir, "users.json"), _users);
        }

        private static T Copy<T>(T value)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json);
        }

        #endregion

        #region Data folder

        public List<FormDefinitionModel> GetForms()
        {
            return Files(Path.Combine(DataDir, "forms"), "*.json").Select(ReadJson<FormDefinitionModel>).ToList();
        }

        public FormDefinitionModel GetForm(Guid formId)
        {
            return ReadJson<FormDefinitionModel>(Path.Combine(DataDir, "forms", formId + ".json"));
        }

        public ListModel GetList(Guid listId)
        {
            return ReadJson<ListModel>(Path.Combine(DataDir, "lists", listId + ".json"));
        }

        /// <summary>
        /// The packages with their item count and their media zip's exact size.
        /// </summary>
        public List<ImportPackageModel> GetPackages()
        {
            var folder = Path.Combine(DataDir, "packages");
            var packages = new List<ImportPackageModel>();
            foreach (var dir in Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal) : Enumerable.Empty<string>())
            {
                var package = ReadJson<ImportPackageModel>(Path.Combine(dir, "package.json"));
                if (package == null)
                    continue;
                var zip = new FileInfo(Path.Combine(dir, "media.zip"));
                package.ZipSize = zip.Exists ? zip.Length : 0;
                package.ItemsCount = _records.Keys.Count(id => _recordPackages.TryGetValue(id, out var p) && p == package.Id && _records[id].DeleteDate == null);
                packages.Add(package);
            }
            return packages;
        }

        /// <summary>
        /// The map layers given to every device, each offline map material with its zip's exact
        /// size.
        /// </summary>
        public List<MapLayerModel> GetMapLayers()
        {
            var layers = ReadJson<List<MapLayerModel>>(Path.Combine(DataDir, "maps", "layers.json")) ?? new List<MapLayerModel>();
            foreach (var material in layers.SelectMany(l => l.OfflineMapPackagesModel).SelectMany(p => p.OfflineMapMaterials))
            {
                var zip = new FileInfo(Path.Combine(DataDir, "maps", material.Id + ".zip"));
                material.ZipFileName = zip.Name;
                material.ZipFileSize = zip.Exists ? zip.Length : 0;
            }
            return layers;
        }

        /// <summary>
        /// Bytes [partIndex * partSize, (partIndex + 1) * partSize) of a file, cut at its end; null
        /// when the file does not exist.
        /// </summary>
        public static byte[] ReadPart(string path, int partIndex, int partSize)
        {
            if (path == null || !File.Exists(path) || partIndex < 0 || partSize <= 0)
                return null;
            using var stream = File.OpenRead(path);
            var start = Math.Min((long)partIndex * partSize, stream.Length);
            var bytes = new byte[Math.Min(partSize, stream.Length - start)];
            stream.Position = start;
            stream.ReadExactly(bytes);
            return bytes;
        }

        #endregion

        #region Records

        public List<SelvedexObjectModel> GetRecords(Func<SelvedexObjectModel, bool> filter)
        {
            lock (_lock)
                return _records.Values.Where(filter).ToList();
        }

        public SelvedexObjectModel GetRecord(Guid id)
        {
            lock (_lock)
                return _records.TryGetValue(id, out var record) ? record : null;
        }

        public Guid? PackageOf(Guid recordId)
        {
            lock (_lock)
                return _recordPackages.TryGetValue(recordId, out var packageId) ? packageId : null;
        }

        /// <summary>
        /// Stores a record sent by the app. The record and each field and value that is new or
        /// changed since the stored version get a new server change date; the values the app
        /// deleted join the server's list of deleted ones.
        /// </summary>
        public SelvedexObjectModel Update(SelvedexObjectModel record)
        {
            lock (_lock)
            {
                var stamp = Stamp();
                _records.TryGetValue(record.Id, out var stored);

                var storedFields = new Dictionary<Guid, SelvedexObjectFieldModel>();
                var storedValues = new Dictionary<Guid, ListItemValueModel>();
                if (stored != null)
                {
                    foreach (var field in AllFields(stored))
                    {
                        storedFields[field.Id] = field;
                        foreach (var value in field.Values)
                            storedValues[value.Id] = value;
                    }
                }
                foreach (var field in AllFields(record))
                {
                    field.ServerChangeDateOffset = storedFields.TryGetValue(field.Id, out var oldField) && oldField.ChangeDateOffset == field.ChangeDateOffset && field.ServerChangeDateOffset != null
                        ? oldField.ServerChangeDateOffset : stamp;
                    foreach (var value in field.Values)
                    {
                        value.ServerChangeDateOffset = storedValues.TryGetValue(value.Id, out var oldValue) && oldValue.ChangeDateOffset == value.ChangeDateOffset && value.ServerChangeDateOffset != null
                            ? oldValue.ServerChangeDateOffset : stamp;
                    }
                }

                record.ServerDeletedFields = (stored?.ServerDeletedFields ?? new List<Guid>())
                    .Union(record.ServerDeletedFields ?? new List<Guid>())
                    .Union(record.ClientDeletedFields ?? new List<Guid>()).ToList();
                record.ServerChangeDateOffset = stamp;
                record.ToSync = false;
                Save(record);
                return record;
            }
        }

        /// <summary>
        /// Marks the records and their children as deleted (they are kept, with a delete date, so
        /// that the devices learn of it); returns their ids.
        /// </summary>
        public List<Guid> Delete(IEnumerable<Guid> ids)
        {
            lock (_lock)
            {
                var deleted = new List<Guid>();
                var pending = new Queue<Guid>(ids);
                while (pending.Count > 0)
                {
                    var id = pending.Dequeue();
                    if (deleted.Contains(id) || !_records.TryGetValue(id, out var record) || record.DeleteDate != null)
                        continue;
                    var stamp = Stamp();
                    record.DeleteDate = stamp;
                    record.ServerChangeDateOffset = stamp;
                    Save(record);
                    deleted.Add(id);
                    foreach (var child in _records.Values.Where(r => r.ParentId == id))
                        pending.Enqueue(child.Id);
                }
                return deleted;
            }
        }

        /// <summary>
        /// Moves a record to a status of its form's workflow and notes the step in its history;
        /// null when the record or the status is unknown.
        /// </summary>
        public SelvedexObjectModel MoveToStatus(Caller caller, Guid recordId, Guid statusId)
        {
            lock (_lock)
            {
                // A copy, as the stored one may be being sent at the same time.
                var record = GetRecord(recordId) is SelvedexObjectModel stored ? Copy(stored) : null;
                var status = record == null ? null : GetForm(record.FormDefinitionId)?.Workflow?.Items?.FirstOrDefault(s => s.Id == statusId);
                if (status == null || record.DeleteDate != null)
                    return null;

                var stamp = Stamp();
                var userId = TokenUser(caller.DeviceUid, caller.UserId);
                record.WorkflowStatusId = status.Id;
                record.WorkflowStatus = status;
                record.WorkflowStatusHistory.Add(new LanraVel.Common.Model.Workflow.WorkflowStatusHistoryModel
                {
                    Id = Guid.NewGuid(),
                    StatusId = status.Id,
                    ChangeUser = _users.TryGetValue(userId, out var user) ? user.Mail : userId.ToString(),
                    TimeStampOffset = stamp,
                });
                record.ChangeUserId = userId;
                record.ServerChangeDateOffset = stamp;
                Save(record);
                return record;
            }
        }

        private void Save(SelvedexObjectModel record)
        {
            _records[record.Id] = record;
            WriteJson(Path.Combine(_storeDir, "records", record.Id + ".json"), record);
        }

        /// <summary>
        /// The record's fields, those inside its dynamic fields included.
        /// </summary>
        public static List<SelvedexObjectFieldModel> AllFields(SelvedexObjectModel record)
        {
            var fields = new List<SelvedexObjectFieldModel>(record.Fields ?? new List<SelvedexObjectFieldModel>());
            var dynamicFields = new Stack<DynamicFieldModel>(record.DynamicFields ?? new DynamicFieldList());
            while (dynamicFields.Count > 0)
            {
                var dynamicField = dynamicFields.Pop();
                fields.AddRange(dynamicField.StandardFields ?? new List<SelvedexObjectFieldModel>());
                foreach (var inner in dynamicField.DynamicFields ?? new DynamicFieldList())
                    dynamicFields.Push(inner);
            }
            return fields;
        }

        #endregion

        #region Media files

        /// <summary>
        /// Stores an uploaded file under store/&lt;kind&gt;/&lt;file id&gt;/ with a note of what it
        /// belongs to.
        /// </summary>
        public void SaveFile(string kind, Caller caller, FileUpload upload)
        {
            var name = Path.GetFileName(upload.FileName ?? "");
            if (name.Length == 0)
                name = upload.FileId.ToString();
            var dir = Path.Combine(_storeDir, kind, upload.FileId.ToString());
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), upload.Content ?? Array.Empty<byte>());
            var content = upload.Content;
            upload.Content = null;
            WriteJson(Path.Combine(dir, "upload.info"), new { date = DateTimeOffset.UtcNow, deviceUid = caller.DeviceUid, userId = caller.UserId, upload });
            upload.Content = content;
        }

        /// <summary>
        /// The content of an uploaded field file, or of the record's package zip entry
        /// &lt;field definition id&gt;/&lt;file name&gt;; null when the server has neither.
        /// </summary>
        public byte[] ReadMedia(Guid fileId, Guid recordId, Guid fieldDefinitionId, string fileName)
        {
            var dir = Path.Combine(_storeDir, "files", fileId.ToString());
            var uploaded = Files(dir, "*").FirstOrDefault(f => Path.GetFileName(f) != "upload.info");
            if (uploaded != null)
                return File.ReadAllBytes(uploaded);

            var packageId = PackageOf(recordId);
            var zipPath = packageId == null ? null : Path.Combine(DataDir, "packages", packageId.ToString(), "media.zip");
            if (zipPath == null || !File.Exists(zipPath) || string.IsNullOrEmpty(fileName))
                return null;
            using var zip = ZipFile.OpenRead(zipPath);
            var entry = zip.GetEntry($"{fieldDefinitionId}/{fileName}") ?? zip.GetEntry($"{fieldDefinitionId}/{fileName.ToLowerInvariant()}");
            if (entry == null)
                return null;
            using var stream = entry.Open();
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        /// <summary>
        /// When the server first saw a file missing.
        /// </summary>
        public DateTimeOffset MissingSince(Guid fileId)
        {
            lock (_lock)
            {
                if (!_missingSince.TryGetValue(fileId.ToString(), out var since))
                    _missingSince[fileId.ToString()] = since = DateTimeOffset.UtcNow;
                return since;
            }
        }

        #endregion
    }
}
