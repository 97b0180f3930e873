// Stand-in for the document server's storage: cabinets, drawers, folders and files kept in a data
// folder (index.json and files/<n>), with users, sessions, locks and the event log.
namespace DWTOServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// One logged operation on an object.
    /// </summary>
    public sealed class ServerEvent
    {
        public string EventType;
        public DateTime OperatedDate;
        public string OperatorName, OperatorEmailAddress, ClientType, ClientAddress, TargetObjectName, ParentObjectId, ParentObjectName, ChildObjectId, ChildObjectName;
    }

    /// <summary>
    /// A failed request, with the web API HRESULT the client hands on.
    /// </summary>
    public sealed class StoreException : Exception
    {
        public const int InvalidUrl = unchecked((int)0x80082001);
        public const int NoCabinet = unchecked((int)0x80082002);
        public const int NoObject = unchecked((int)0x80082003);
        public const int InvalidParameter = unchecked((int)0x80082005);
        public const int InvalidSession = unchecked((int)0x80082011);
        public const int NoPermission = unchecked((int)0x80082013);
        public const int Locked = unchecked((int)0x80082014);
        public const int InvalidTarget = unchecked((int)0x80082021);
        public const int Exists = unchecked((int)0x80082029);
        public const int AlreadyLocked = unchecked((int)0x80082031);
        public const int NotLocked = unchecked((int)0x80082032);
        public const int LogonFailure = unchecked((int)0x8007052E);

        public StoreException(int code, string message)
            : base(message)
        {
            this.Code = code;
        }

        public int Code { get; private set; }
    }

    /// <summary>
    /// A cabinet, drawer, folder or file. Kind has the client's ObjectType values.
    /// </summary>
    public sealed class StoreObject
    {
        public const int File = 1, Folder = 2, Drawer = 3, UserDrawer = 4;

        public string Id, Cabinet, Parent, Name, Owner, Creator, LockedBy;
        public int Kind, Pages;
        public bool ReadOnly;
        public long Size;
        public DateTime Created, Modified, Changed;
    }

    /// <summary>
    /// The server's data: thread-safe, saved to the data folder on every change.
    /// </summary>
    public sealed class Store
    {
        private readonly object sync = new object();
        private readonly string dataFolder;
        private readonly IDictionary<string, string> users;
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, StoreObject> objects;
        private readonly Data data;

        private sealed class Data
        {
            public int Next;
            public Dictionary<string, string> Cabinets = new Dictionary<string, string>();
            public List<StoreObject> Objects = new List<StoreObject>();
            public List<ServerEvent> Events = new List<ServerEvent>();
        }

        /// <summary>
        /// Opens the data folder; an empty one gets a cabinet with a plain and a read-only drawer.
        /// Every user gets a user drawer in every cabinet.
        /// </summary>
        public Store(string dataFolder, IDictionary<string, string> users)
        {
            this.dataFolder = dataFolder;
            this.users = users;
            Directory.CreateDirectory(Path.Combine(dataFolder, "files"));
            string index = Path.Combine(dataFolder, "index.json");
            data = File.Exists(index) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(index)) : new Data();
            objects = data.Objects.ToDictionary(o => o.Id);
            if (data.Cabinets.Count == 0)
            {
                string cabinet = "cabinet" + (++data.Next);
                data.Cabinets.Add(cabinet, "Cabinet");
                Add(cabinet, cabinet, StoreObject.Drawer, "Drawer", null, null);
                Add(cabinet, cabinet, StoreObject.Drawer, "Read-only drawer", null, null).ReadOnly = true;
            }

            foreach (string cabinet in data.Cabinets.Keys)
            {
                foreach (string user in users.Keys.Where(u => !data.Objects.Any(o => o.Cabinet == cabinet && o.Owner == u)))
                {
                    Add(cabinet, cabinet, StoreObject.UserDrawer, user, user, user);
                }
            }

            Save();
        }

        #region users and sessions

        public bool CheckUser(string user, string password)
        {
            string known;
            return user != null && users.TryGetValue(user, out known) && known == password;
        }

        public string OpenSession(string user)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (sessions)
            {
                sessions[token] = user;
            }

            return token;
        }

        public string SessionUser(string token)
        {
            string user;
            lock (sessions)
            {
                return token != null && sessions.TryGetValue(token, out user) ? user : null;
            }
        }

        public void CloseSession(string token)
        {
            lock (sessions)
            {
                sessions.Remove(token);
            }
        }

        #endregion

        #region queries

        public bool CabinetExists(string cabinetId)
        {
            lock (sync)
            {
                return cabinetId != null && data.Cabinets.ContainsKey(cabinetId);
            }
        }

        public bool ObjectExists(string objectId)
        {
            lock (sync)
            {
                return Find(objectId) != null;
            }
        }

        public string ObjectName(string objectId)
        {
            lock (sync)
            {
                StoreObject found = Find(objectId);
                return found == null ? null : found.Name;
            }
        }

        public DateTime LastChanged(string folderId)
        {
            lock (sync)
            {
                StoreObject found = Find(folderId);
                return found == null ? DateTime.MinValue : found.Changed;
            }
        }

        public IList<ServerEvent> GetEvents(string objectId)
        {
            lock (sync)
            {
                StoreObject found = Find(objectId);
                return found == null ? new List<ServerEvent>() : data.Events.Where(e => e.ParentObjectId == found.Id || e.ChildObjectId == found.Id).ToList();
            }
        }

        /// <summary>
        /// Cabinet ids and names.
        /// </summary>
        public IList<KeyValuePair<string, string>> Cabinets()
        {
            lock (sync)
            {
                return data.Cabinets.ToList();
            }
        }

        /// <summary>
        /// The children of a cabinet (its drawers) or of a drawer or folder that the user may see.
        /// </summary>
        public IList<StoreObject> Children(string user, string id, bool folders, bool files)
        {
            lock (sync)
            {
                string parent = data.Cabinets.ContainsKey(id ?? string.Empty) ? id : Container(user, id).Id;
                return data.Objects.Where(o => o.Parent == parent && CanRead(user, o)
                    && (o.Kind == StoreObject.File ? files : folders)).OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// An object the user may see.
        /// </summary>
        public StoreObject Get(string user, string id)
        {
            lock (sync)
            {
                return Require(user, id);
            }
        }

        public bool CanRead(string user, StoreObject target)
        {
            StoreObject drawer = DrawerOf(target);
            return drawer.Owner == null || drawer.Owner == user;
        }

        public bool CanWrite(string user, StoreObject target)
        {
            return CanRead(user, target) && !DrawerOf(target).ReadOnly;
        }

        public StoreObject DrawerOf(StoreObject target)
        {
            lock (sync)
            {
                while (target.Kind == StoreObject.File || target.Kind == StoreObject.Folder)
                {
                    target = objects[target.Parent];
                }

                return target;
            }
        }

        /// <summary>
        /// Where a file's content is kept.
        /// </summary>
        public string ContentPath(StoreObject file)
        {
            return Path.Combine(dataFolder, "files", file.Id.Substring(3));
        }

        /// <summary>
        /// A new temporary file for an upload in progress.
        /// </summary>
        public string TempPath()
        {
            return Path.Combine(dataFolder, "files", "upload-" + Guid.NewGuid().ToString("N"));
        }

        #endregion

        #region operations

        /// <summary>
        /// Stores an uploaded file (moving the temporary file in); a taken name gets mark and a number of place digits.
        /// </summary>
        public StoreObject Upload(string user, string folderId, string name, string mark, int place, string tempPath, int pages, Client client)
        {
            lock (sync)
            {
                StoreObject folder = Writable(user, Container(user, folderId));
                CheckName(name);
                string unique = name;
                for (int n = 1; NameTaken(folder, unique); ++n)
                {
                    if (string.IsNullOrEmpty(mark))
                    {
                        throw new StoreException(StoreException.Exists, "The name exists.");
                    }

                    unique = Path.GetFileNameWithoutExtension(name) + mark + n.ToString().PadLeft(place, '0') + Path.GetExtension(name);
                }

                StoreObject file = Add(folder.Cabinet, folder.Id, StoreObject.File, unique, null, user);
                file.Size = new FileInfo(tempPath).Length;
                file.Pages = pages;
                System.IO.File.Move(tempPath, ContentPath(file));
                Log("upload", user, client, file.Name, folder, file);
                Save();
                return file;
            }
        }

        /// <summary>
        /// Logs the download of a file and gives it back.
        /// </summary>
        public StoreObject Download(string user, string id, Client client)
        {
            lock (sync)
            {
                StoreObject file = RequireFile(user, id);
                Log("download", user, client, file.Name, objects[file.Parent], file);
                Save();
                return file;
            }
        }

        public void Delete(string user, string id)
        {
            lock (sync)
            {
                StoreObject file = Unlocked(user, Writable(user, RequireFile(user, id)));
                data.Objects.Remove(file);
                objects.Remove(file.Id);
                System.IO.File.Delete(ContentPath(file));
                Touch(file.Parent);
                Save();
            }
        }

        public void Move(string user, string id, string folderId, Client client)
        {
            lock (sync)
            {
                StoreObject target = Unlocked(user, Writable(user, Require(user, id)));
                StoreObject folder = Writable(user, Container(user, folderId));
                if (target.Kind != StoreObject.File && target.Kind != StoreObject.Folder)
                {
                    throw new StoreException(StoreException.InvalidTarget, "Only files and folders move.");
                }

                for (StoreObject up = folder; up != null; up = up.Parent == null ? null : Find(up.Parent))
                {
                    if (up == target)
                    {
                        throw new StoreException(StoreException.InvalidTarget, "A folder cannot move into itself.");
                    }
                }

                if (NameTaken(folder, target.Name))
                {
                    throw new StoreException(StoreException.Exists, "The name exists.");
                }

                Touch(target.Parent);
                target.Parent = folder.Id;
                target.Cabinet = folder.Cabinet;
                Touch(folder.Id);
                Log("move", user, client, target.Name, folder, target);
                Save();
            }
        }

        public StoreObject CreateFolder(string user, string parentId, string name, Client client)
        {
            lock (sync)
            {
                StoreObject parent = Writable(user, Container(user, parentId));
                CheckName(name);
                if (NameTaken(parent, name))
                {
                    throw new StoreException(StoreException.Exists, "The name exists.");
                }

                StoreObject folder = Add(parent.Cabinet, parent.Id, StoreObject.Folder, name, null, user);
                Log("createFolder", user, client, name, parent, folder);
                Save();
                return folder;
            }
        }

        public void Lock(string user, string id, Client client)
        {
            lock (sync)
            {
                StoreObject file = Writable(user, RequireFile(user, id));
                if (file.LockedBy != null)
                {
                    throw new StoreException(StoreException.AlreadyLocked, "The file is locked by " + file.LockedBy + ".");
                }

                file.LockedBy = user;
                Touch(file.Parent);
                Log("lock", user, client, file.Name, objects[file.Parent], file);
                Save();
            }
        }

        public void Unlock(string user, string id, Client client)
        {
            lock (sync)
            {
                StoreObject file = RequireFile(user, id);
                if (file.LockedBy == null)
                {
                    throw new StoreException(StoreException.NotLocked, "The file is not locked.");
                }

                Unlocked(user, file).LockedBy = null;
                Touch(file.Parent);
                Log("unlock", user, client, file.Name, objects[file.Parent], file);
                Save();
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Who calls: remote address and client type, for the event log.
        /// </summary>
        public sealed class Client
        {
            public string Address, Type;
        }

        /// <summary>
        /// The object of an id "vk:n" (also given as "n" or with another prefix before the last ':').
        /// </summary>
        private StoreObject Find(string id)
        {
            StoreObject found;
            return id != null && objects.TryGetValue("vk:" + id.Substring(id.LastIndexOf(':') + 1), out found) ? found : null;
        }

        private StoreObject Require(string user, string id)
        {
            StoreObject found = Find(id);
            if (found == null)
            {
                throw new StoreException(StoreException.NoObject, "The object does not exist.");
            }

            if (!CanRead(user, found))
            {
                throw new StoreException(StoreException.NoPermission, "The object is not accessible.");
            }

            return found;
        }

        private StoreObject Container(string user, string id)
        {
            StoreObject found = Require(user, id);
            if (found.Kind == StoreObject.File)
            {
                throw new StoreException(StoreException.InvalidTarget, "The object is not a folder.");
            }

            return found;
        }

        private StoreObject RequireFile(string user, string id)
        {
            StoreObject found = Require(user, id);
            if (found.Kind != StoreObject.File)
            {
                throw new StoreException(StoreException.InvalidTarget, "The object is not a file.");
            }

            return found;
        }

        private StoreObject Writable(string user, StoreObject target)
        {
            if (!CanWrite(user, target))
            {
                throw new StoreException(StoreException.NoPermission, "The drawer is read-only.");
            }

            return target;
        }

        private static StoreObject Unlocked(string user, StoreObject target)
        {
            if (target.LockedBy != null && target.LockedBy != user)
            {
                throw new StoreException(StoreException.Locked, "The file is locked by " + target.LockedBy + ".");
            }

            return target;
        }

        private static void CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
            {
                throw new StoreException(StoreException.InvalidParameter, "The name is invalid.");
            }
        }

        private bool NameTaken(StoreObject folder, string name)
        {
            return data.Objects.Any(o => o.Parent == folder.Id && string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private StoreObject Add(string cabinet, string parent, int kind, string name, string owner, string creator)
        {
            DateTime now = DateTime.UtcNow;
            StoreObject added = new StoreObject { Id = "vk:" + (++data.Next), Cabinet = cabinet, Parent = parent, Kind = kind, Name = name, Owner = owner, Creator = creator, Created = now, Modified = now, Changed = now };
            data.Objects.Add(added);
            objects.Add(added.Id, added);
            Touch(parent);
            return added;
        }

        private void Touch(string folderId)
        {
            StoreObject folder = Find(folderId);
            if (folder != null)
            {
                DateTime now = DateTime.UtcNow;
                folder.Changed = now > folder.Changed ? now : folder.Changed.AddTicks(1);
            }
        }

        private void Log(string type, string user, Client client, string target, StoreObject parent, StoreObject child)
        {
            data.Events.Add(new ServerEvent
            {
                EventType = type, OperatedDate = DateTime.UtcNow, OperatorName = user, OperatorEmailAddress = string.Empty,
                ClientType = client.Type, ClientAddress = client.Address, TargetObjectName = target,
                ParentObjectId = parent.Id, ParentObjectName = parent.Name, ChildObjectId = child.Id, ChildObjectName = child.Name
            });
        }

        private void Save()
        {
            string index = Path.Combine(dataFolder, "index.json");
            System.IO.File.WriteAllText(index + ".new", JsonConvert.SerializeObject(data, Formatting.Indented));
            if (System.IO.File.Exists(index))
            {
                System.IO.File.Delete(index);
            }

            System.IO.File.Move(index + ".new", index);
        }

        #endregion
    }
}
