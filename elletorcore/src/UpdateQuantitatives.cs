using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace elletor.core
{
    /// <summary>
    /// Tallies the fixtures found in each room and hands the per-room lists to
    /// RoomUtils.SetRoomNameParameter, which writes the totals back to the model.
    /// </summary>
    public class UpdateQuantitatives
    {
        public static void Update(UIDocument uidoc, List<Room> rooms, bool hidro = true, bool electric = true)
        {
            List<List<Element>> list_hydraulics = new List<List<Element>> { };
            List<List<Element>> list_electrics = new List<List<Element>> { };
            List<string> roomnames = new List<string> { };
            List<bool> hidro_rooms_bool = new List<bool> { };
            List<bool> electric_rooms_bool = new List<bool> { };

            string roomname;

            foreach (Room room in rooms)
            {
                // The two true arguments ask for both the plumbing and the electrical lookups,
                // whichever of the hidro and electric flags are set.
                var (level_devices, level_wastehidraulics, level_feedelectricals, level_distelectricals) = RoomUtils.GetElementsInsideRoom(room, true, true);

                List<Element> room_elements = new List<Element> { };

                // A room counts as skipped for plumbing when that side is not requested or both
                // plumbing lookups came back null; an empty list still counts as valid.
                bool hidro_invalid = !hidro | level_wastehidraulics == null & level_devices == null;
                hidro_rooms_bool.Add(hidro_invalid);

                bool electric_invalid = !electric | level_feedelectricals == null & level_distelectricals == null;
                electric_rooms_bool.Add(electric_invalid);

                // A room with nothing on a side gets a null entry in that side's list, so every
                // list keeps one entry per room.
                if (electric_invalid & hidro_invalid)
                {
                    list_hydraulics.Add(null);
                    list_electrics.Add(null);
                    roomnames.Add(null);
                    continue;
                }

                // The key is the room name and level joined by " - ", the label Generate writes
                // and filters on, for example "Kitchen - Level 1".
                roomname = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " - " + room.get_Parameter(BuiltInParameter.ROOM_LEVEL_NAME).AsString();
                roomnames.Add(roomname);


                if (!electric_invalid)
                {
                    room_elements = new List<Element> { };

                    if (level_feedelectricals != null) room_elements.AddRange(level_feedelectricals);
                    if (level_distelectricals != null) room_elements.AddRange(level_distelectricals);

                    list_electrics.Add(room_elements);
                }
                else list_electrics.Add(null);

                if (!hidro_invalid)
                {
                    room_elements = new List<Element> { };
                    if (level_devices != null) room_elements.AddRange(level_devices);
                    if (level_wastehidraulics != null) room_elements.AddRange(level_wastehidraulics);
                    list_hydraulics.Add(room_elements);

                }
                else list_hydraulics.Add(null);

            }


            // hidro_rooms_bool and electric_rooms_bool hold one entry per room, in the same order
            // as rooms.
            RoomUtils.SetRoomNameParameter(list_hydraulics, list_electrics, roomnames, hidro_rooms_bool, electric_rooms_bool);

            TaskDialog.Show("Sucesso", "Quantitativos atualizados.");

        }
    }
}
