/*
 * The graphics of the configuration: the default graphics (the formats that new graphic elements
 * take, one element per kind) and the user graphics (the elements that the user keeps for reuse).
 * Each is a graphics document read from the workspace in use on first use and written back when
 * the workspace is saved.
 */
using System.IO;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Application
{
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Name of the file of a workspace that holds the default graphics.
        /// </summary>
        public const string DefaultGraphicsFileName = "DefaultGraphics.cz";

        /// <summary>
        /// Name of the file of a workspace that holds the user graphics.
        /// </summary>
        public const string UserGraphicsFileName = "UserGraphics.cz";

        private GraphicsDocument defaultGraphics;

        private GraphicsDocument userGraphics;

        /// <summary>
        /// Gets the default graphics: the formats that new graphic elements take.
        /// </summary>
        public GraphicsDocument DefaultGraphics
        {
            get
            {
                if (this.defaultGraphics == null)
                {
                    this.defaultGraphics = this.LoadGraphics(DefaultGraphicsFileName);
                }

                return this.defaultGraphics;
            }
        }

        /// <summary>
        /// Gets the user graphics: the elements that the user keeps for reuse.
        /// </summary>
        public GraphicsDocument UserGraphics
        {
            get
            {
                if (this.userGraphics == null)
                {
                    this.userGraphics = this.LoadGraphics(UserGraphicsFileName);
                }

                return this.userGraphics;
            }
        }

        private GraphicsDocument LoadGraphics(string fileName)
        {
            GraphicsDocument document = new GraphicsDocument();
            Workspace workspace = this.ActiveWorkspace;
            if (workspace != null)
            {
                string path = Path.Combine(workspace.Directory, fileName);
                if (File.Exists(path))
                {
                    document.Open(path);
                }
            }

            return document;
        }

        partial void SaveGraphics(Workspace workspace)
        {
            if (this.defaultGraphics != null)
            {
                this.defaultGraphics.SaveAs(Path.Combine(workspace.Directory, DefaultGraphicsFileName));
            }

            if (this.userGraphics != null)
            {
                this.userGraphics.SaveAs(Path.Combine(workspace.Directory, UserGraphicsFileName));
            }
        }
    }
}
