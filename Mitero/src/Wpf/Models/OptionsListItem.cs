/*
 * Plain data holder for one options section: an icon, a title and its option value strings.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Mitero.Wpf.Models
{
    public class OptionsListItem
    {
        public ImageSource SectionIcon { get; set; }
        public string SectionTitle { get; set; }
        public IEnumerable<string> OptionValues { get; set; }
    }
}
