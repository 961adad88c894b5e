/*
 * Declares a class with no members beyond an empty constructor.
 */
namespace ZendaVel.Data{

    class MessageData{
        public MessageData(){
        }
    }
}
