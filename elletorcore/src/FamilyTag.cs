/*
 * Maps a family tag to the JSON keys id, name and description, and adds a checked flag that is
 * left out of JSON and is the only property raising PropertyChanged, so bound views can follow
 * selection.
 */
namespace elletor.core
{
    public class FamilyTag : System.ComponentModel.INotifyPropertyChanged
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int Id { get; set; }
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        private bool isCheckedp;
        [Newtonsoft.Json.JsonIgnore]
        public bool isChecked
        {
            get { return isCheckedp; }
            // Notifies only on a real change, so setting the same value raises nothing.
            set { if (isCheckedp != value) { isCheckedp = value; OnNotifyPropertyChanged("isChecked"); } }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(memberName));
            }
        }
    }
}
