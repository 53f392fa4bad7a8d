/*
 * Loads an animated sprite description from an XML file and draws it into a GameEngine2D scene.
 * Folder and file elements are parsed first, creating one texture per file, then entity elements,
 * each of which builds its animations. A mainline key holds inline objects or references to keys
 * on the animation's timelines. Drawing goes from model to entity to animation to the mainline key
 * chosen by time modulo the animation length. Each object becomes a new SpriteUV child of the
 * scene. All lookups are by list position, and the folder, file, timeline and key numbers read
 * from the file are used directly as those positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;

namespace PSMSpriter
{
    public class PSMSpriterModel
    {
        /// <summary>
        /// The outer index is the folder position and the inner index the file position; objects
        /// use both as the folder and file numbers they store.
        /// </summary>
        private List<List<PSMSpriterFile>> folders = new List<List<PSMSpriterFile>>();
        private List<PSMSpriterEntity> entities = new List<PSMSpriterEntity>();

        /// <summary>
        /// Parsing and texture creation run inside the constructor; any exception is rethrown to
        /// the caller after cleanup.
        /// </summary>
        public PSMSpriterModel(string folder, string file)
        {
            try
            {
                loadFile(folder, file);
            }
            catch
            {
                // A load that fails part way releases the textures it had already created.
                destroy();
                throw;
            }
        }

        /// <summary>
        /// Disposes the texture of each loaded file, folder by folder; the lists themselves are not
        /// cleared.
        /// </summary>
        public void destroy()
        {
            foreach (List<PSMSpriterFile> files in folders)
            {
                foreach (PSMSpriterFile texture in files)
                {
                    texture.texture.Dispose();
                }
            }
        }

        /// <summary>
        /// entity and animation are list positions, not the id attributes from the file; time_ms is
        /// wrapped by the animation's length further down.
        /// </summary>
        public void draw(int entity, float x, float y, float scale, bool flip_h, int animation, Vector4 col, int time_ms, Scene scene)
        {
            PSMSpriterEntity ent = entities[entity];
            ent.draw(x, y, scale, flip_h, animation, col, time_ms, scene, folders);
        }

        private void loadFile(string foldername, string filename)
        {
            XmlDocument document = new XmlDocument();
            // The two strings are joined as given, so foldername needs its trailing separator.
            document.Load(foldername + filename);

            PSMSpriterModel.debug("Attempting to load spriter file " + foldername + filename);
            PSMSpriterModel.debug("Loading files and folders ...");
            // parse folders first
            XmlNodeList folderNodes = document.SelectNodes("//folder");
            // "//folder" matches folder elements at any depth, in document order.
            foreach (XmlNode folderNode in folderNodes)
            {
                int folder = int.Parse(folderNode.Attributes["id"].Value);

                // One list is added per folder element, and only when its id lies past the end, so
                // ids 0, 1 and 2 in order fill positions 0, 1 and 2. A repeated id appends its
                // files to the existing list.
                if (folders.Count < folder + 1)
                {
                    folders.Add(new List<PSMSpriterFile>());
                }

                if (folderNode.HasChildNodes)
                {
                    foreach (XmlNode fileNode in folderNode.ChildNodes)
                    {
                        // Files are appended in document order and later looked up with the file
                        // id as a position, so file ids must count up from 0 within each folder.
                        int file = int.Parse(fileNode.Attributes["id"].Value);
                        // The name attribute is taken relative to the model's folder.
                        string path = foldername + fileNode.Attributes["name"].InnerText;
                        folders[folder].Add(new PSMSpriterFile(path, folder, file));
                        PSMSpriterModel.debug(path + " " + folder + "/" + file);
                    }
                }
            }
            PSMSpriterModel.debug("done.\n");
            // parse game objects second
            PSMSpriterModel.debug("Attempting to load entity");
            // Entities are appended in document order, so the index passed to draw is an entity's
            // position, whatever its id attribute says.
            XmlNodeList entityNodes = document.SelectNodes("//entity");
            foreach (XmlNode entityNode in entityNodes)
            {
                int entityID = int.Parse(entityNode.Attributes["id"].InnerText);
                string entityName = entityNode.Attributes["name"].InnerText;
                PSMSpriterEntity ent = new PSMSpriterEntity(entityID, entityName);
                PSMSpriterModel.debug("loaded entity named " + entityName);
                if (entityNode.HasChildNodes)
                {
                    foreach (XmlNode animNode in entityNode.ChildNodes)
                    {
                        // Only animation children are kept; other child elements of an entity are
                        // skipped.
                        if (animNode.Name.Equals("animation"))
                        {
                            ent.addAnimation(animNode);
                        }
                    }
                }
                entities.Add(ent);
            }

            PSMSpriterModel.debug("done.\n");
        }

        public static void debug(string debug_message)
        {
        }
    }

    public class PSMSpriterEntity
    {
        private int id;
        private string name;
        private List<PSMSpriterAnimation> animations = new List<PSMSpriterAnimation>();

        public PSMSpriterEntity(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Reads the animation's id, name and length. length uses the same units as the key times
        /// and must be non-zero, because drawing takes the time modulo it.
        /// </summary>
        public void addAnimation(XmlNode animation)
        {
            int id = int.Parse(animation.Attributes["id"].Value);
            string name = animation.Attributes["name"].Value;
            int length = int.Parse(animation.Attributes["length"].Value);
            PSMSpriterModel.debug("found animation: " + name + " " + id + "/" + length);
            PSMSpriterAnimation psma = new PSMSpriterAnimation(name, id, length, animation);
            animations.Add(psma);
        }

        public void draw(float x, float y, float scale, bool flip_h, int animation, Vector4 col, int time_ms, Scene scene, List<List<PSMSpriterFile>> folders)
        {
            PSMSpriterAnimation anim = animations[animation];
            anim.draw(x, y, scale, flip_h, col, time_ms, scene, folders);
        }

    }

    public class PSMSpriterAnimation
    {
        private string name;
        private int id;
        private int length;
        /// <summary>
        /// Mainline keys in document order; getAnimationKeys picks the last one whose time has
        /// passed, which is the current key when the times increase.
        /// </summary>
        private List<PSMSpriterKey> mainline = new List<PSMSpriterKey>();
        /// <summary>
        /// Timelines in document order, looked up by the timeline number in object references.
        /// </summary>
        private List<PSMSpriterTimeline> timelines = new List<PSMSpriterTimeline>();

        public PSMSpriterAnimation(string name, int id, int length, XmlNode animation)
        {
            this.name = name;
            this.id = id;
            this.length = length;

            // Only mainline and timeline children are read; any other child is ignored.
            foreach (XmlNode node in animation)
            {
                if (node.Name.Equals("mainline"))
                {
                    PSMSpriterModel.debug(">found mainline");
                    foreach (XmlNode key in node.ChildNodes)
                    {
                        if (key.Name.Equals("key"))
                        {
                            int key_id = int.Parse(key.Attributes["id"].Value);
                            // A key with no time attribute starts at 0.
                            int key_time = key.Attributes["time"] == null ? 0 : int.Parse(key.Attributes["time"].Value);
                            PSMSpriterModel.debug(">    found key " + key_id + "/" + key_time);
                            PSMSpriterKey psm_key = new PSMSpriterKey(key_id, key_time);
                            mainline.Add(psm_key);
                            // A mainline key can mix references to timeline keys with inline
                            // objects; both go into one list and are drawn in that order.
                            foreach (XmlNode objectRef in key.ChildNodes)
                            {
                                if (objectRef.Name.Equals("object_ref"))
                                {
                                    int ref_id = int.Parse(objectRef.Attributes["id"].Value);
                                    int ref_timeline = int.Parse(objectRef.Attributes["timeline"].Value);
                                    int ref_key = int.Parse(objectRef.Attributes["key"].Value);
                                    PSMSpriterModel.debug(">    adding obj_ref " + ref_id);
                                    psm_key.addObject(new PSMSpriterObjectRef(ref_id, ref_timeline, ref_key));
                                }
                                if (objectRef.Name.Equals("object"))
                                {
                                    int ref_folder = int.Parse(objectRef.Attributes["folder"].Value);
                                    int ref_file = int.Parse(objectRef.Attributes["file"].Value);
                                    // Numbers are parsed with the invariant culture, so a value
                                    // such as 1.5 reads the same under any device locale. A
                                    // missing attribute gives 0 for position, angle and pivot_x, 1
                                    // for scale and 1 for pivot_y.
                                    float ref_x = objectRef.Attributes["x"] == null ? 0 : float.Parse(objectRef.Attributes["x"].Value, CultureInfo.InvariantCulture);
                                    float ref_y = objectRef.Attributes["y"] == null ? 0 : float.Parse(objectRef.Attributes["y"].Value, CultureInfo.InvariantCulture);
                                    float ref_scale_x = objectRef.Attributes["scale_x"] == null ? 1 : float.Parse(objectRef.Attributes["scale_x"].Value, CultureInfo.InvariantCulture);
                                    float ref_scale_y = objectRef.Attributes["scale_y"] == null ? 1 : float.Parse(objectRef.Attributes["scale_y"].Value, CultureInfo.InvariantCulture);
                                    float ref_angle = objectRef.Attributes["angle"] == null ? 0 : float.Parse(objectRef.Attributes["angle"].Value, CultureInfo.InvariantCulture);
                                    float ref_pivot_x = objectRef.Attributes["pivot_x"] == null ? 0 : float.Parse(objectRef.Attributes["pivot_x"].Value, CultureInfo.InvariantCulture);
                                    float ref_pivot_y = objectRef.Attributes["pivot_y"] == null ? 1 : float.Parse(objectRef.Attributes["pivot_y"].Value, CultureInfo.InvariantCulture);
                                    PSMSpriterModel.debug(">    adding obj");
                                    psm_key.addObject(new PSMSpriterObject(ref_folder, ref_file, ref_x, ref_y, ref_angle, ref_scale_x, ref_scale_y, ref_pivot_x, ref_pivot_y));
                                }
                            }
                        }
                    }
                }
                else if (node.Name.Equals("timeline"))
                {
                    int ref_id = int.Parse(node.Attributes["id"].Value);
                    string ref_name = node.Attributes["name"] == null ? "" : node.Attributes["name"].Value;
                    PSMSpriterModel.debug("*found timeline " + ref_name);
                    PSMSpriterTimeline timeline = new PSMSpriterTimeline(ref_id, ref_name);
                    timelines.Add(timeline);
                    foreach (XmlNode key in node.ChildNodes)
                    {
                        if (key.Name.Equals("key"))
                        {
                            int key_id = int.Parse(key.Attributes["id"].Value);
                            int key_time = key.Attributes["time"] == null ? 0 : int.Parse(key.Attributes["time"].Value);
                            // A missing spin means 1; when rotating between keys, spin is compared
                            // with 1 and -1 to pick the direction.
                            int key_spin = key.Attributes["spin"] == null ? 1 : int.Parse(key.Attributes["spin"].Value);
                            PSMSpriterModel.debug("*    found key " + key_id + "/" + key_time);
                            PSMSpriterKey psm_key = new PSMSpriterKey(key_id, key_time, key_spin);
                            timeline.addKey(psm_key);
                            foreach (XmlNode objectRef in key.ChildNodes)
                            {
                                if (objectRef.Name.Equals("object"))
                                {
                                    if (objectRef.Attributes["file"] == null)
                                    {
                                        PSMSpriterModel.debug("EMPTY");
                                        // is empty name
                                        continue;
                                    }
                                    int ref_file = int.Parse(objectRef.Attributes["file"].Value);
                                    int ref_folder = int.Parse(objectRef.Attributes["folder"].Value);
                                    float ref_x = objectRef.Attributes["x"] == null ? 0 : float.Parse(objectRef.Attributes["x"].Value, CultureInfo.InvariantCulture);
                                    float ref_y = objectRef.Attributes["y"] == null ? 0 : float.Parse(objectRef.Attributes["y"].Value, CultureInfo.InvariantCulture);
                                    float ref_scale_x = objectRef.Attributes["scale_x"] == null ? 1 : float.Parse(objectRef.Attributes["scale_x"].Value, CultureInfo.InvariantCulture);
                                    float ref_scale_y = objectRef.Attributes["scale_y"] == null ? 1 : float.Parse(objectRef.Attributes["scale_y"].Value, CultureInfo.InvariantCulture);
                                    float ref_angle = objectRef.Attributes["angle"] == null ? 0 : float.Parse(objectRef.Attributes["angle"].Value, CultureInfo.InvariantCulture);
                                    float ref_pivot_x = objectRef.Attributes["pivot_x"] == null ? 0 : float.Parse(objectRef.Attributes["pivot_x"].Value, CultureInfo.InvariantCulture);
                                    float ref_pivot_y = objectRef.Attributes["pivot_y"] == null ? 1 : float.Parse(objectRef.Attributes["pivot_y"].Value, CultureInfo.InvariantCulture);
                                    PSMSpriterModel.debug("*    adding obj");
                                    psm_key.addObject(new PSMSpriterObject(ref_folder, ref_file, ref_x, ref_y, ref_angle, ref_scale_x, ref_scale_y, ref_pivot_x, ref_pivot_y));
                                }
                            }
                        }
                    }
                }
            }
        }

        public void draw(float x, float y, float scale, bool flip_h, Vector4 col, int time_ms, Scene scene, List<List<PSMSpriterFile>> folders)
        {
            PSMSpriterKey first;
            PSMSpriterKey second;
            // Time is wrapped into one animation cycle, so 2300 with length 1000 becomes 300, and
            // the mainline key active at that time is drawn.
            getAnimationKeys(time_ms % length, out first, out second);

            // The mainline key is drawn with no tween target, so its inline objects keep their
            // stored pose; only the timeline keys it references are interpolated.
            first.draw(x, y, scale, flip_h, col, time_ms % length, length, null, scene, folders, timelines);
        }

        /// <summary>
        /// Scans every key and keeps the last one whose time is at or before time_ms; second is the
        /// key after it, wrapping to the first. With keys at 0, 200 and 500 and a time of 600,
        /// first is the key at 500 and second the key at 0.
        /// </summary>
        private void getAnimationKeys(int time_ms, out PSMSpriterKey first, out PSMSpriterKey second)
        {
            first = null;
            second = null;
            for (int i = 0; i < mainline.Count; i++)
            {
                if (mainline[i].time <= time_ms)
                {
                    first = mainline[i];
                    second = mainline[(i + 1) % mainline.Count];
                }
            }
        }
    }

    public class PSMSpriterKey
    {
        /// <summary>
        /// Holds PSMSpriterObjectRef and PSMSpriterObject items, told apart by type when drawing;
        /// their order is the order in which sprites are added to the scene.
        /// </summary>
        private List<object> objects = new List<object>();
        public int key;
        public int time;
        /// <summary>
        /// Set only by the three-argument constructor, which timeline keys use; mainline keys keep
        /// 0.
        /// </summary>
        public int spin;

        public PSMSpriterKey(int key, int time)
        {
            this.key = key;
            this.time = time;
        }

        public PSMSpriterKey(int key, int time, int spin)
        {
            this.key = key;
            this.time = time;
            this.spin = spin;
        }

        public void addObject(PSMSpriterObjectRef obj)
        {
            objects.Add(obj);
        }

        public void addObject(PSMSpriterObject obj)
        {
            objects.Add(obj);
        }

        /// <summary>
        /// Draws each item of this key into scene. A reference recurses into the referenced
        /// timeline key, with that timeline's next key as tweenTo. An inline object is interpolated
        /// toward tweenTo's first object when there is one. time_ms is the time within the cycle,
        /// and length is the cycle length, used when a segment wraps past the end.
        /// </summary>
        public void draw(float x, float y, float scale, bool flip_h, Vector4 col, int time_ms, int length, PSMSpriterKey tweenTo, Scene scene, List<List<PSMSpriterFile>> folders, List<PSMSpriterTimeline> timelines)
        {
            // Records the texture of the most recently drawn inline object; it stays null when the
            // key holds only references or nothing, which skips the final sprite.
            TextureInfo last = null;
            foreach (object obj in objects)
            {
                if (obj is PSMSpriterObjectRef)
                {
                    PSMSpriterObjectRef objectRef = (PSMSpriterObjectRef)obj;
                    // The tween target is the referenced key's successor on its timeline, wrapping
                    // from the last key back to key 0; a timeline with a single key has nothing to
                    // move toward.
                    PSMSpriterKey keyTweenTo = timelines[objectRef.timeline].keys[(objectRef.key + 1) % timelines[objectRef.timeline].keys.Count];
                    if (timelines[objectRef.timeline].keys.Count == 1) keyTweenTo = null;

                    timelines[objectRef.timeline].keys[objectRef.key].draw(x, y, scale, flip_h, col, time_ms, length, keyTweenTo, scene, folders, timelines);
                }
                else if (obj is PSMSpriterObject)
                {
                    PSMSpriterObject object_current = (PSMSpriterObject)obj;
                    float object_x;
                    float object_y;
                    float object_scale_x;
                    float object_scale_y;
                    float object_angle = 0;
                    float object_pivot_x;
                    float object_pivot_y;
                    if (tweenTo != null && tweenTo.objects.Count > 0)
                    {
                        // change is the fraction of the way from this key to tweenTo: keys at 200
                        // and 400 at time 300 give 0.5. When tweenTo's time is earlier, the
                        // segment ends at length instead, so keys at 800 and 0 with length 1000 at
                        // time 900 also give 0.5.
                        float change = ((float)time_ms - (float)time) / ((tweenTo.time < time ? length : tweenTo.time) - (float)time);
                        // Only the first object of the target key is used; a target key with no
                        // objects leaves the pose as it is.
                        PSMSpriterObject object_second = (PSMSpriterObject)tweenTo.objects[0];
                        object_x = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.x, object_second.x, change);
                        object_y = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.y, object_second.y, change);
                        object_scale_x = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.scale_x, object_second.scale_x, change);
                        object_scale_y = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.scale_y, object_second.scale_y, change);
                        object_pivot_x = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.pivot_x, object_second.pivot_x, change);
                        object_pivot_y = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.pivot_y, object_second.pivot_y, change);

                        // Angles are in degrees. spin 1 lifts a lower target by 360 and spin -1
                        // drops a higher target by 360, fixing the turn direction: 350 to 10 with
                        // spin 1 lerps toward 370, reaching 360 at 0.5, and 10 to 350 with spin -1
                        // lerps toward -10.
                        bool forceSpinL = false;
                        bool forceSpinR = false;
                        if (object_second.angle - object_current.angle < 0 && spin == 1) forceSpinL = true;
                        if (object_second.angle - object_current.angle > 0 && spin == -1) forceSpinR = true;

                        object_angle = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(object_current.angle,
                            object_second.angle + (forceSpinL ? 360 : 0) - (forceSpinR ? 360 : 0),
                            change);
                    }
                    else
                    {
                        object_x = object_current.x;
                        object_y = object_current.y;
                        object_scale_x = object_current.scale_x;
                        object_scale_y = object_current.scale_y;
                        object_angle = object_current.angle;
                        object_pivot_x = object_current.pivot_x;
                        object_pivot_y = object_current.pivot_y;
                    }
                    // Mirroring negates x, turns an angle a into 360 - a (30 becomes 330) and
                    // pivot_x p into 1 - p (0.25 becomes 0.75), while FlipU mirrors the texture
                    // itself.
                    if (flip_h)
                    {
                        object_x *= -1.0f;
                        object_angle -= 360;
                        object_angle *= -1.0f;
                        object_pivot_x -= 1;
                        object_pivot_x *= -1.0f;
                    }

                    // The stored folder and file numbers index folders directly.
                    TextureInfo texture = folders[object_current.folder][object_current.file].texture;
                    last = texture;
                    SpriteUV sprite = new SpriteUV(texture);

                    // The quad takes the texture's pixel size, and the pivot, a fraction of the
                    // quad, is used both to centre the sprite and as its pivot. The position is
                    // the object's offset times scale, added to the caller's x and y.
                    sprite.Quad.S = new Vector2(texture.Texture.Width, texture.Texture.Height);
                    sprite.Position = new Vector2(object_x * scale + x, object_y * scale + y);
                    sprite.CenterSprite(new Vector2(object_pivot_x, object_pivot_y));
                    sprite.Pivot = new Vector2(object_pivot_x, object_pivot_y);
                    sprite.Rotate(Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Deg2Rad(object_angle));
                    sprite.Scale = new Vector2(object_scale_x * scale, object_scale_y * scale);
                    sprite.FlipU = flip_h;
                    sprite.Color = col;
                    // Each call adds new sprites and removes none, so the scene's children grow
                    // with every draw.
                    scene.AddChild(sprite);
                }
            }

            // A key that drew no inline object adds nothing more.
            if (last == null)
                return;
            SpriteUV spr = new SpriteUV(last);
            spr.Quad.S = new Vector2(0, 0);
            scene.AddChild(spr);
        }
    }

    /// <summary>
    /// One image placement: folder and file select the texture, x and y are an offset multiplied by
    /// the model scale, angle is in degrees, and the pivot is a fraction of the image.
    /// </summary>
    public class PSMSpriterObject
    {
        public int folder;
        public int file;
        public float x;
        public float y;
        public float angle;
        public float scale_x;
        public float scale_y;
        public float pivot_x;
        public float pivot_y;

        public PSMSpriterObject(int folder, int file, float x, float y, float angle, float scale_x, float scale_y, float pivot_x, float pivot_y)
        {
            this.folder = folder;
            this.file = file;
            this.x = x;
            this.y = y;
            this.angle = angle;
            this.scale_x = scale_x;
            this.scale_y = scale_y;
            this.pivot_x = pivot_x;
            this.pivot_y = pivot_y;
        }
    }

    /// <summary>
    /// Points at keys[key] of timelines[timeline] in the owning animation; both numbers are used as
    /// list positions.
    /// </summary>
    public class PSMSpriterObjectRef
    {
        public int id;
        public int timeline;
        public int key;

        public PSMSpriterObjectRef(int id, int timeline, int key)
        {
            this.id = id;
            this.timeline = timeline;
            this.key = key;
        }
    }

    /// <summary>
    /// Keys in document order; a reference's key number is a position in this list, and tweening
    /// steps to the next position, wrapping to 0.
    /// </summary>
    public class PSMSpriterTimeline
    {
        public int id;
        public string name;
        public List<PSMSpriterKey> keys = new List<PSMSpriterKey>();

        public PSMSpriterTimeline(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public void addKey(PSMSpriterKey key)
        {
            keys.Add(key);
        }
    }

    public class PSMSpriterFile
    {
        public TextureInfo texture;
        public int folder;
        public int file;

        /// <summary>
        /// Loads the texture without mipmaps as soon as the file entry is built; a failure here
        /// propagates out of loadFile, where the model's constructor cleans up.
        /// </summary>
        public PSMSpriterFile(string path, int folderID, int fileID)
        {
            folder = folderID;
            this.file = fileID;
            // Collapses doubled separators left by joining the folder and the name, so
            // "img//a.png" becomes "img/a.png".
            path = path.Replace("//", "/");
            texture = new TextureInfo(new Texture2D(path, false), new Vector2i(16, 16));
        }
    }
}
